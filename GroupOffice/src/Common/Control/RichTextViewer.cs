/*
 * Renders a chat message string as read-only rich text. Each piece of text that matches the URL
 * pattern becomes a clickable hyperlink that opens through the shell. When RichContent changes,
 * the static callback first measures the widest line of the text and keeps that width in Tag. It
 * then builds a new FlowDocument and clamps MaxWidth to the chat history width of the hosting
 * ChatWindow. ReSetWidth later reapplies the clamp from Tag, for example after the window is
 * resized, using reserves that depend on the kind of bubble.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Text.RegularExpressions;
using GroupOffice.Chat;
using GroupOffice.Define;
using GroupOffice.Chat.Model;
using System.Diagnostics;
using GroupOffice.Util;

namespace GroupOffice.Common.Control
{
    class RichTextViewer : RichTextBox
    {
        /// <summary>
        /// The property is registered with RichTextBox as its owner type. The change callback
        /// checks that the target is a RichTextViewer and returns without doing anything otherwise.
        /// </summary>
        public static readonly DependencyProperty RichContentProperty =
            DependencyProperty.Register(RichContentPropertyName,
                                        typeof(string),
                                        typeof(RichTextBox), new PropertyMetadata(RichContentPropertyChanged));

        public string RichContent
        {
            get { return (string)GetValue(RichContentProperty); }
            set { SetValue(RichContentProperty, value); }
        }

        public const string RichContentPropertyName = "RichContent";

        public static readonly DependencyProperty ContentObjectProperty =
          DependencyProperty.Register(ContentObjectPropertyName,
                                      typeof(object),
                                      typeof(RichTextBox), new PropertyMetadata());

        public object ContentObject
        {
            get { return GetValue(ContentObjectProperty); }
            set { SetValue(ContentObjectProperty, value); }
        }

        public const string ContentObjectPropertyName = "ContentObject";

        private static readonly Regex RE_URL = new Regex(@"((https?|ftp)://|w{3}[.])[-a-zA-Z0-9+&@#/%?=~_|!:,.;]*[-a-zA-Z0-9+&@#/%=~_|]");
        /// <summary>
        /// When this count is exceeded, the oldest entry is dropped from the window's list of
        /// bubble viewers.
        /// </summary>
        private static readonly int VIRTUAL_RICHTEXTVIEWER_FETCH_COUNT = 20;

        public RichTextViewer()
        {
            IsReadOnly = true;
        }

        private static void RichContentPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {

            var richTextViewer = dependencyObject as RichTextViewer;

            if (richTextViewer == null)
            {
                return;
            }

            // Hard cast, so the control must be hosted in a ChatWindow whenever RichContent is
            // set.
            var wind = (ChatWindow)Window.GetWindow(dependencyObject);

            // Removing one entry before each add means the list holds at most 21 viewers.
            if (wind.bubbleRichTextVeiwser.Count > VIRTUAL_RICHTEXTVIEWER_FETCH_COUNT)
                wind.bubbleRichTextVeiwser.RemoveAt(0);

            wind.bubbleRichTextVeiwser.Add(dependencyObject);

            // Vertical tabs and tabs are stripped before the text is measured or displayed.
            string content = escapeChareter(
                    (string)dependencyPropertyChangedEventArgs.NewValue
            );

            // For null or empty text the viewer keeps its previous document and width, although it
            // has already been added to the list above.
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            // GetContentWidth replaces this viewer's Document with a measuring document, which the
            // Clear on the next line then empties.
            double contentWidth = GetContentWidth(richTextViewer, content);

            richTextViewer.Document.Blocks.Clear();

            // The natural width is stored here so that ReSetWidth can recompute the clamp without
            // measuring again.
            richTextViewer.Tag = contentWidth;

            var doc = new FlowDocument();
            var paragraph = new Paragraph();

            doc.Blocks.Add(paragraph);

            var matchUrl = RE_URL.Matches(content);

            if (matchUrl.Count > 0)
            {
                int beforActualLength = 0;

                foreach (Match m in RE_URL.Matches(content))
                {
                    if (m.Index != beforActualLength)
                    {
                        var t = content.Substring(beforActualLength, m.Index - beforActualLength);
                        paragraph.Inlines.Add(new Run(t));
                    }

                    var url = new Hyperlink(new Run(m.Value));
                    // Tag holds the raw URL text, which OnUrlClick passes to Process.Start.
                    url.Tag = m.Value;
                    url.Click += OnUrlClick;

                    paragraph.Inlines.Add(url);

                    // The cursor moves to just past the match, so that the next gap or the
                    // trailing text starts there.
                    beforActualLength = m.Index + m.Length;
                }

                if (beforActualLength < content.Length)
                {
                    paragraph.Inlines.Add(new Run(
                                content.Substring(beforActualLength)
                            ));
                }
            }
            else
            {
                paragraph.Inlines.Add(new Run(content));
            }

            richTextViewer.Document = doc;
            richTextViewer.Width = contentWidth;

            // Fallback MaxWidth, used when neither width gives a positive limit.
            double maxWidth = 200;

            {
                // Horizontal space reserved in the chat history: 120 in room chats and 100
                // otherwise.
                int withValue = 0;

                if (wind.mDataCtx.mChatType == ChatType.room)
                {
                    withValue = 120;
                }
                else
                {
                    withValue = 100;
                }

                double maxWithValue = 0;

                // The limit is the smaller of the content width and the history width minus the
                // reserve. Example: content 300, history 350, room chat gives 350 - 120 = 230.
                if (contentWidth > 0 || wind._chatHistory.ActualWidth - withValue > 0)
                {
                    if (contentWidth > wind._chatHistory.ActualWidth - withValue)
                    {
                        maxWithValue = wind._chatHistory.ActualWidth - withValue;
                    }
                    else
                    {
                        maxWithValue = contentWidth;
                    }
                }

                if (maxWithValue > 0)
                {
                    richTextViewer.MaxWidth = maxWithValue;
                }
                else
                {
                    richTextViewer.MaxWidth = maxWidth;
                }
            }
        }

        /// <summary>
        /// Reapplies the width clamp using the width saved in Tag, so it requires that RichContent
        /// has been set with non-empty text first. The reserve depends on the chat type and on
        /// whether this viewer's ContentObject is a LeftTextSpeech. Note that ContentObject is read
        /// from this instance, not from the dependencyObject argument.
        /// </summary>
        public void ReSetWidth(DependencyObject dependencyObject, ChatWindow parentWindow)
        {
            var richTextViewer = dependencyObject as RichTextBox;

            if (richTextViewer == null || ContentObject == null)
            {
                return;
            }

            double value = (Double)richTextViewer.Tag;
            richTextViewer.Width = value;

            int withValue = 0;

            if (parentWindow.mDataCtx.mChatType == ChatType.room)
            {
                // LeftTextSpeech bubbles reserve 120 in rooms and 100 otherwise. All other content
                // reserves 70.
                if (ContentObject.GetType() == typeof(LeftTextSpeech))
                {
                    withValue = 120;
                }
                else
                {
                    withValue = 70;
                }
            }
            else
            {
                if (ContentObject.GetType() == typeof(LeftTextSpeech))
                {
                    withValue = 100;
                }
                else
                {
                    withValue = 70;
                }
            }

            // Example: saved width 400, history 300, reserve 70 gives MaxWidth 230. Width stays at
            // 400 and is capped by MaxWidth.
            if (value > parentWindow._chatHistory.ActualWidth - withValue)
            {
                richTextViewer.MaxWidth = parentWindow._chatHistory.ActualWidth - withValue;
            }
            else
            {
                richTextViewer.MaxWidth = value;
            }
        }

        /// <summary>
        /// Measures only the longest line. The line is laid out in a 9999 by 9999 box, and the
        /// width is the right edge of the document's end position plus the left and right page
        /// padding. A result under 15 is raised to 50. Because totalWidth starts at 0, the value
        /// returned is always that border width.
        /// </summary>
        public static double GetContentWidth(RichTextBox rtb, string content)
        {
            double totalWidth = 0;
            var doc = new FlowDocument();

            String longestLine = string.Empty;

            foreach (string line in content.Split(new char[2] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (longestLine == string.Empty)
                {
                    longestLine = line;
                }

                // Lines are compared by their byte length in Encoding.Default, so multibyte
                // characters count as wider. On a tie the earlier line is kept.
                if (System.Text.Encoding.Default.GetBytes(longestLine).Length < System.Text.Encoding.Default.GetBytes(line).Length)
                {
                    longestLine = line;
                }
            }

            {
                var paragraph = new Paragraph();
                doc.Blocks.Add(paragraph);
                paragraph.Inlines.Add(new Run(longestLine));

                rtb.Document = doc;
                {
                    int wideValue = 9999;
                    rtb.Width = wideValue;
                    rtb.MaxWidth = wideValue;

                    // Arrange forces layout so that the character rectangles below return real
                    // positions.
                    rtb.Arrange(new Rect(0, 0, wideValue, wideValue));

                    TextPointer tpDocStart = doc.ContentStart;
                    tpDocStart.GetCharacterRect(LogicalDirection.Forward);

                    Rect rect = doc.ContentEnd.GetCharacterRect(LogicalDirection.Forward);

                    var borderWidth = rect.Right + doc.PagePadding.Left + doc.PagePadding.Right;

                    if (borderWidth < 15)
                    {
                        borderWidth = 50;
                    }

                    if (totalWidth < borderWidth)
                    {
                        totalWidth = borderWidth;
                    }

                    return totalWidth;
                }
            }
        }

        private static string escapeChareter(string text)
        {
            // Null is passed through unchanged. The callback then treats it like empty text.
            if (text == null) return text;

            if (text.Contains("\u000B") || text.Contains("\t"))
            {
                text = text.Replace("\u000B", "");
                text = text.Replace("\t", "");
            }

            return text;
        }

        private static void OnUrlClick(object sender, RoutedEventArgs e)
        {
            var ulrValue = "";

            try
            {
                Hyperlink hyperlink = (Hyperlink)sender;
                ulrValue = hyperlink.Tag.ToString();
                // Process.Start hands the URL text to the shell. Any failure, including a bad Tag,
                // is caught and logged together with the URL.
                Process.Start(ulrValue);
            }
            catch (Exception ee)
            {
                GroupOffice.Util.Logger.writeError(new String[] { "RichTextViewer/OnUrlClick url=" , ulrValue , " ", ee.Message});
            }
        }
    }
}
