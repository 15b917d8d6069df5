/*
 * Callback signature that receives a single string reply and returns nothing.
 */
namespace GroupOffice.Util
{
    public delegate void DelegateMessage(string Reply);
}
