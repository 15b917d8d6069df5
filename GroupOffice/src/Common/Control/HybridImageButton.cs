using System.Windows.Controls;

namespace GroupOffice.Common.Control
{
    // The image button of the image viewers (save): callers use it as a Button (Click, IsEnabled).
    public class HybridImageButton : Button
    {
    }
}
