/*
 * Tests the RichTextBox on a shown form whose text is "Hello world hello", so the five-letter
 * words sit at 0, 6 and 12. xUnit builds a new instance, and so a new form, for each test, and
 * Dispose closes it. ColoursEveryOccurrence checks Highlight and KelimeRengi the same way: both
 * occurrences of hello turn red whatever their case, world keeps its colour, and the selection and
 * scroll position survive the call.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

// Mono's WinForms wants one thread, so every test stays in this class.
public class RichTextBoxTests : IDisposable
{
    private readonly Form form = new Form { Width = 300, Height = 150 };
    private readonly Renberio.Windows.Forms.RichTextBox box = new Renberio.Windows.Forms.RichTextBox { Dock = DockStyle.Fill };

    public RichTextBoxTests()
    {
        form.Controls.Add(box);
        form.Show();
        box.Text = "Hello world hello";
        Application.DoEvents();
    }

    public void Dispose() => form.Dispose();

    /// <summary>
    /// Every word under test is five letters long, so selecting five characters from its start
    /// covers exactly that word.
    /// </summary>
    private Color ColourOf(int start, Func<Color> read)
    {
        box.Select(start, 5);
        return read();
    }

    [Fact]
    public void SelectionBackColorReadsBackOnlyWhereItWasSet()
    {
        box.Select(6, 5);
        box.SelectionBackColor = Color.Yellow;
        Assert.Equal(Color.Yellow.ToArgb(), ColourOf(6, () => box.SelectionBackColor).ToArgb());
        // Where no background was set, the reading is the control's own BackColor rather than an
        // empty colour.
        Assert.Equal(box.BackColor.ToArgb(), ColourOf(0, () => box.SelectionBackColor).ToArgb());
    }

    [Fact]
    public void ClearBackColorClearsTheSelectionOrAllAndKeepsTheSelection()
    {
        box.SelectAll();
        box.SelectionBackColor = Color.Yellow;
        box.Select(6, 5);
        box.ClearBackColor(false);
        Assert.Equal(box.BackColor.ToArgb(), ColourOf(6, () => box.SelectionBackColor).ToArgb());
        Assert.Equal(Color.Yellow.ToArgb(), ColourOf(12, () => box.SelectionBackColor).ToArgb());
        box.Select(2, 3);
        // With no argument the whole text is cleared: hello at 12 lies outside the selection 2 to
        // 5, yet it loses its yellow.
        box.ClearBackColor();
        Assert.Equal(2, box.SelectionStart);
        Assert.Equal(3, box.SelectionLength);
        Assert.Equal(box.BackColor.ToArgb(), ColourOf(12, () => box.SelectionBackColor).ToArgb());
    }

    [Fact]
    public void ScrollToBottomShowsTheLastLine()
    {
        // Sixty one-character lines are far taller than the 150-pixel form, so the text must
        // scroll.
        box.Text = string.Join("\n", new string('x', 60).ToCharArray());
        box.ScrollToBottom();
        Assert.True(box.GetPositionFromCharIndex(0).Y < 0);
        int last = box.GetPositionFromCharIndex(box.TextLength - 1).Y;
        Assert.InRange(last, 0, box.ClientSize.Height - 1);
    }

    private void ColoursEveryOccurrence(Action<string, Color> colour, Func<Color> read)
    {
        Color before = ColourOf(6, read);
        box.Text += new string('\n', 30) + "end";
        box.ScrollToBottom();
        box.Select(6, 5);
        // A word not in the text must change nothing, not even the selected world that is checked
        // at the end.
        colour("absent", Color.Blue);
        box.Select(box.TextLength - 2, 1);
        int top = box.GetPositionFromCharIndex(0).Y;
        colour("hello", Color.Red);
        Assert.Equal(box.TextLength - 2, box.SelectionStart);
        Assert.Equal(1, box.SelectionLength);
        Assert.Equal(top, box.GetPositionFromCharIndex(0).Y);
        Assert.Equal(Color.Red.ToArgb(), ColourOf(0, read).ToArgb());
        Assert.Equal(Color.Red.ToArgb(), ColourOf(12, read).ToArgb());
        Assert.Equal(before.ToArgb(), ColourOf(6, read).ToArgb());
    }

    [Fact]
    public void HighlightColoursTheBackOfEveryOccurrence() => ColoursEveryOccurrence(box.Highlight, () => box.SelectionBackColor);

    [Fact]
    public void KelimeRengiColoursTheTextOfEveryOccurrence() => ColoursEveryOccurrence(box.KelimeRengi, () => box.SelectionColor);
}
