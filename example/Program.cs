// Example: Example.exe FILE WORD1 WORD2 shows FILE's text in the control, highlights WORD1 in
// yellow, colours WORD2 red and scrolls to the bottom.
using System.Drawing;
using System.IO;
using System.Windows.Forms;

static class Program
{
    static void Main(string[] args)
    {
        Form form = new Form { Text = "Example", Width = 640, Height = 400 };
        Renberio.Windows.Forms.RichTextBox box = new Renberio.Windows.Forms.RichTextBox { Dock = DockStyle.Fill, Text = File.ReadAllText(args[0]) };
        form.Controls.Add(box);
        form.Shown += delegate
        {
            box.Highlight(args[1], Color.Yellow);
            box.KelimeRengi(args[2], Color.Red);
            box.ScrollToBottom();
        };
        Application.Run(form);
    }
}
