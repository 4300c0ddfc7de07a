// Stand-in for Windows' user32, for Mono on Linux: libuser32.so (user32.c) hands the calls of
// Renberio.Windows.Forms.RichTextBox on to this class, which does their work on Mono's own
// TextBoxBase: its document's text runs and its scroll bars.
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace User32Stub
{
    public static class User32
    {
        private const int EM_GETCHARFORMAT = 0x400 + 58;
        private const int EM_SETCHARFORMAT = 0x400 + 68;
        private const int EM_SETSCROLLPOS = 0x400 + 222;
        private const int CFE_AUTOBACKCOLOR = 0x04000000;
        private const BindingFlags Internal = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // Reads one of Mono's internal fields or properties.
        private static object Get(object owner, string name)
        {
            FieldInfo field = owner.GetType().GetField(name, Internal);
            return field != null ? field.GetValue(owner) : owner.GetType().GetProperty(name, Internal).GetValue(owner, null);
        }

        private static ScrollBar Bar(IntPtr hWnd, int bar)
        {
            return (ScrollBar)Get(Control.FromHandle(hWnd), bar == 0 ? "UIAHScrollBar" : "UIAVScrollBar");
        }

        /// <summary>
        /// Only the three messages above are handled and others give 0, unlike Windows, which
        /// passes any message to the window. EM_GETCHARFORMAT writes just the background colour and
        /// ignores wParam.
        /// </summary>
        public static int SendMessage(IntPtr hWnd, int msg, int wParam, IntPtr lParam)
        {
            Control box = Control.FromHandle(hWnd);
            if (msg == EM_SETSCROLLPOS)
            {
                foreach (int bar in new[] { 0, 1 })
                {
                    ScrollBar scroll = Bar(hWnd, bar);
                    scroll.Value = Math.Max(scroll.Minimum, Math.Min(scroll.Maximum, Marshal.ReadInt32(lParam, bar * 4)));
                }
                return 1;
            }
            object document = Get(box, "document");
            object start = Get(document, "selection_start");
            object line = Get(start, "line");
            int pos = (int)Get(start, "pos") + 1;
            if (msg == EM_GETCHARFORMAT)
            {
                object tag = line.GetType().GetMethod("FindTag", Internal).Invoke(line, new object[] { pos });
                Color back = (Color)Get(tag, "BackColor");
                Marshal.WriteInt32(lParam, 64, ColorTranslator.ToOle(back.IsEmpty ? box.BackColor : back));
                return 1;
            }
            if (msg == EM_SETCHARFORMAT)
            {
                Color back = (Marshal.ReadInt32(lParam, 8) & CFE_AUTOBACKCOLOR) != 0 ? Color.Empty : ColorTranslator.FromOle(Marshal.ReadInt32(lParam, 64));
                object end = Get(document, "selection_end");
                MethodInfo format = document.GetType().GetMethod("FormatText", Internal);
                object backColorOnly = Enum.ToObject(format.GetParameters()[7].ParameterType, 2);
                format.Invoke(document, new object[] { line, pos, Get(end, "line"), (int)Get(end, "pos") + 1, null, Color.Empty, back, backColorOnly });
                box.Invalidate();
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Only the position is written and the caller's mask is ignored, unlike Windows, which
        /// fills the fields the mask asks for.
        /// </summary>
        public static int GetScrollInfo(IntPtr hWnd, int bar, IntPtr info)
        {
            Marshal.WriteInt32(info, 20, Bar(hWnd, bar).Value);
            return 1;
        }

        public static int GetScrollRange(IntPtr hWnd, int bar, IntPtr min, IntPtr max)
        {
            ScrollBar scroll = Bar(hWnd, bar);
            Marshal.WriteInt32(min, scroll.Minimum);
            Marshal.WriteInt32(max, scroll.Maximum);
            return 1;
        }
    }
}
