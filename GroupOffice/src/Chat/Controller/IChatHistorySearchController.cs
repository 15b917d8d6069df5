/*
 * Searches chat history by keyword, then pages through further results.
 */
namespace GroupOffice.Chat.Controller
{
    interface IChatHistorySearchController
    {
        void SearchHistory(string keyword);

        void GetNextPage();
    }
}
