/*
 * Extends the WinForms rich text box with per-range background colouring, whole-word foreground
 * recolouring and scroll control, all done by sending Win32 messages to the control's handle.
 * Colour changes go through a CHARFORMAT2-shaped struct applied to the current selection, so the
 * public methods move the selection over each target range. Highlight, KelimeRengi and
 * ClearBackColor share one sequence: freeze painting, save the scroll position and selection,
 * recolour, restore the selection, restore the scroll position, then unfreeze. GetScrollBarPos
 * supplies the saved scroll positions, and EM_SETSCROLLPOS puts them back.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Renberio.Windows.Forms
{
    [ToolboxBitmap("C:\\Program Files\\Microsoft Visual Studio .NET 2003\\Vc7\\agsrichtext.bmp"), DesignerCategory("UserControl")]
    public class RichTextBox : System.Windows.Forms.RichTextBox
    {
        /// <summary>
        /// Field order and sizes mirror the Win32 CHARFORMAT2 layout, because cbSize is taken from
        /// Marshal.SizeOf and the control reads fields by offset.
        /// </summary>
        private struct CharFormat2
        {
            public int cbSize;
            public int dwMask;
            public int dwEffects;
            public int yHeight;
            public int yOffset;
            public int crTextColor;
            public byte bCharSet;
            public byte bPitchAndFamily;
            /// <summary>
            /// Marshalled inline as a fixed buffer of LF_FACESIZE characters, so the struct size
            /// does not depend on the string.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = LF_FACESIZE)]
            public string szFaceName;
            public short wWeight;
            public short sSpacing;
            public int crBackColor;
            public int lcid;
            public int dwReserved;
            public short sStyle;
            public short wKerning;
            public byte bUnderlineType;
            public byte bAnimation;
            public byte bRevAuthor;
            public byte bReserved1;

        }

        private const int LF_FACESIZE = 32;
        private const int CFM_BACKCOLOR = 0x04000000;
        /// <summary>
        /// The effect bit has the same value as the mask bit; setting it in dwEffects tells the
        /// control to use its default background instead of crBackColor.
        /// </summary>
        private const int CFE_AUTOBACKCOLOR = CFM_BACKCOLOR;
        private const int WM_USER = 0x0400;
        private const int EM_SETCHARFORMAT = (WM_USER + 68);
        private const int EM_SETBKGNDCOLOR = (WM_USER + 67);
        private const int EM_GETCHARFORMAT = (WM_USER + 58);
        private const int WM_SETTEXT = 0xC;
        /// <summary>
        /// Passed as wParam so EM_GETCHARFORMAT and EM_SETCHARFORMAT act on the current selection
        /// rather than on default formatting.
        /// </summary>
        private const long SCF_SELECTION = 0x1L;

        /// <summary>
        /// The struct is passed by ref so the control can write into it for EM_GETCHARFORMAT.
        /// </summary>
        [DllImport("user32", EntryPoint = "SendMessageA", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SendMessage(IntPtr hWnd, int Msg, int wParam, ref CharFormat2 lParam);

        [DllImport("User32", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        static extern bool GetScrollInfo(IntPtr hWnd, ScrollBarTypes fnBar, ref SCROLLINFO lpsi);

        [DllImport("user32.dll", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        static extern bool LockWindowUpdate(IntPtr hWndLock);


        [DllImport("User32", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        static extern bool GetScrollRange(IntPtr hWnd, int nBar, ref int lpMinPos, ref int lpMaxPos);

        #region "SetScrollPos API"

        // use this if trying to scroll to location equal to or greater than 65,536

        [DllImport("user32", EntryPoint = "SendMessageA", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr SendMessage(IntPtr hWnd, Int32 msg, Int32 wParam, POINT lParam);


        /// <summary>
        /// Declared as a class so interop passes it to SendMessage as a pointer, which
        /// EM_SETSCROLLPOS expects in lParam.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        class POINT
        {
            public int x;
            public int y;

            public POINT()
            {
            }

            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        #endregion

        #region "GetScrollInfo api"

        /// <summary>
        /// cbSize must be set to the marshalled size before the call, as GetScrollBarPos does.
        /// </summary>
        private struct SCROLLINFO
        {
            public int cbSize;
            public ScrollBarInfoFlags fMask;
            public int nMin;
            public int nMax;
            public int nPage;
            public int nPos;
            public int nTrackPos;
        }

        private enum ScrollBarFlags
        {
            SBS_HORZ = 0x0,
            SBS_VERT = 0x1,
            SBS_TOPALIGN = 0x2,
            SBS_LEFTALIGN = 0x2,
            SBS_BOTTOMALIGN = 0x4,
            SBS_RIGHTALIGN = 0x4,
            SBS_SIZEBOXTOPLEFTALIGN = 0x2,
            SBS_SIZEBOXBOTTOMRIGHTALIGN = 0x4,
            SBS_SIZEBOX = 0x8,
            SBS_SIZEGRIP = 0x10
        }

        private enum ScrollBarInfoFlags
        {
            SIF_RANGE = 0x1,
            SIF_PAGE = 0x2,
            SIF_POS = 0x4,
            SIF_DISABLENOSCROLL = 0x8,
            SIF_TRACKPOS = 0x10,
            SIF_ALL = SIF_RANGE | SIF_PAGE | SIF_POS | SIF_TRACKPOS
        }

        private enum ScrollBarTypes
        {
            SB_HORZ = 0x0,
            SB_VERT = 0x1,
            SB_CTL = 0x2,
            SB_BOTH = 0x3
        }

        private enum EMFlags
        {
            /// <summary>
            /// lParam for this message points to a POINT holding the horizontal and vertical scroll
            /// offsets.
            /// </summary>
            EM_SETSCROLLPOS = (WM_USER + 222)
        }
        #endregion

        public RichTextBox() : base()
        {
            
        }



        /// <summary>
        /// Reads or writes the background colour of the selection through a CHARFORMAT2 whose mask
        /// names only the background colour, so other formatting is left alone.
        /// </summary>
        public System.Drawing.Color SelectionBackColor
        {
            get
            {
                CharFormat2 cf = new CharFormat2();
                cf.dwMask = CFM_BACKCOLOR;

                cf.cbSize = Marshal.SizeOf(cf);

                SendMessage(Handle, EM_GETCHARFORMAT, (int)SCF_SELECTION, ref cf);

                // crBackColor holds an OLE COLORREF, which FromOle turns back into a Color.
                return ColorTranslator.FromOle(cf.crBackColor);
            }
            set
            {
                CharFormat2 cf = new CharFormat2();
                cf.crBackColor = ColorTranslator.ToOle(value);
                cf.dwMask = CFM_BACKCOLOR;

                cf.cbSize = Marshal.SizeOf(cf);

                SendMessage(Handle, EM_SETCHARFORMAT, (int)SCF_SELECTION, ref cf);

            }
        }

        /// <summary>
        /// Resets the background to the control's automatic colour, across all text when ClearAll
        /// is true and otherwise only over the current selection, keeping the user's selection and
        /// scroll position.
        /// </summary>
        public void ClearBackColor(bool ClearAll=true)
        {
            CharFormat2 cf = new CharFormat2();

           
            
            
            // Freezes repainting so the temporary SelectAll is never drawn; the matching unlock
            // with IntPtr.Zero at the end must always follow.
            LockWindowUpdate(Handle);
            this.SuspendLayout();

            int SelL, HScrollPos;
            // Scroll positions are saved before any selection change, because selecting text can
            // scroll the caret into view.
            int VScrollPos = GetScrollBarPos(Handle, ScrollBarTypes.SB_VERT);

            HScrollPos = GetScrollBarPos(Handle, ScrollBarTypes.SB_HORZ);

            int SelStart = this.SelectionStart;
            
            SelL = SelectionLength;
            
            if (ClearAll)
            {
                this.SelectAll();
            }

            cf.crBackColor = -1;
            cf.dwMask = CFM_BACKCOLOR;
            cf.dwEffects = CFE_AUTOBACKCOLOR;
            cf.cbSize = Marshal.SizeOf(cf);
            SendMessage(Handle, EM_SETCHARFORMAT, (int)SCF_SELECTION, ref cf);

            // The selection is restored before the scroll position so that any scrolling caused by
            // reselecting is overridden afterwards.
            this.SelectionStart = SelStart;
            SelectionLength = SelL;

            // this has to be used instead of the SetScrollPos, as the scroller abilities
            // of the Rich Text Control are limited to 65,536
            POINT tP = new POINT(HScrollPos, VScrollPos);
            SendMessage(Handle, (int)EMFlags.EM_SETSCROLLPOS, 0, tP);
            
            this.ResumeLayout();
            
            LockWindowUpdate(IntPtr.Zero);

            

        }

        /// <summary>
        /// Asks only for the thumb position with SIF_POS and returns nPos; if GetScrollInfo fails,
        /// nPos keeps its initial 0.
        /// </summary>
        private int GetScrollBarPos(System.IntPtr hWnd, ScrollBarTypes BarType)
        {
            SCROLLINFO tSI = new SCROLLINFO();

            tSI.fMask = ScrollBarInfoFlags.SIF_POS;
            tSI.cbSize = Marshal.SizeOf(tSI);

            GetScrollInfo(hWnd, BarType, ref tSI);

            return tSI.nPos;
        }

        /// <summary>
        /// Sets the background colour of each case-insensitive-by-default match of the search
        /// string using SelectionBackColor, then restores the selection and scroll state.
        /// </summary>
        public void Highlight(string NeBulayim, System.Drawing.Color Highlight)
        {
            LockWindowUpdate(Handle);
            this.SuspendLayout();
            
            RichTextBoxFinds SearchOption = RichTextBoxFinds.None;
            int SearchLength;
            int k;
            int HScrollPos;
            int VScrollPos = this.GetScrollBarPos(Handle, ScrollBarTypes.SB_VERT);

            HScrollPos = this.GetScrollBarPos(Handle, ScrollBarTypes.SB_HORZ);

            int SelStart = this.SelectionStart;
            int SelL = SelectionLength;
            k = 0;
            SearchLength = NeBulayim.Length;
            // Find returns the match index or -1; each pass restarts after the end of the previous
            // match, so matches never overlap. For text "aaaa" and "aa", matches are at 0 and 2.
            while ((k = Find(NeBulayim, k, SearchOption)) > -1)
            {
                Select(k, SearchLength);
                this.SelectionBackColor = Highlight;
                // Reading the selection back after Select gives the position the control actually
                // accepted, which becomes the next search start.
                k = this.SelectionStart + SelectionLength;
            }

            this.SelectionStart = SelStart;
            SelectionLength = SelL;

            POINT tP = new POINT(HScrollPos, VScrollPos);
            SendMessage(Handle, (int)EMFlags.EM_SETSCROLLPOS, 0, tP);
            this.ResumeLayout();
            
            LockWindowUpdate(IntPtr.Zero);
        }

        /// <summary>
        /// Same search loop as Highlight, but sets the foreground SelectionColor of every match
        /// instead of its background.
        /// </summary>
        public void KelimeRengi(string NeBulayim, System.Drawing.Color KelimeRengi)
        {
            LockWindowUpdate(Handle);
            this.SuspendLayout();
            
            RichTextBoxFinds SearchOption = RichTextBoxFinds.None;
            int SearchLength;
            int k;
            int HScrollPos;
            int VScrollPos = this.GetScrollBarPos(Handle, ScrollBarTypes.SB_VERT);

            HScrollPos = this.GetScrollBarPos(Handle, ScrollBarTypes.SB_HORZ);

            int SelStart = this.SelectionStart;
            int SelL = SelectionLength;
            k = 0;
            SearchLength = NeBulayim.Length;
            // A match at index 0 is accepted because the test is greater than -1.
            while ((k = Find(NeBulayim, k, SearchOption)) > -1)
            {
                Select(k, SearchLength);
                SelectionColor = KelimeRengi;
                k = this.SelectionStart + SelectionLength;
            }

            this.SelectionStart = SelStart;
            SelectionLength = SelL;

            POINT tP = new POINT(HScrollPos, VScrollPos);
            SendMessage(Handle, (int)EMFlags.EM_SETSCROLLPOS, 0, tP);
            this.ResumeLayout();
            
            LockWindowUpdate(IntPtr.Zero);
        }

        /// <summary>
        /// Reads the vertical scroll range and scrolls so the top offset is the range maximum minus
        /// the control height in pixels. For a maximum of 2000 and Height 300, the view is set to y
        /// 1700 with x 0.
        /// </summary>
        public void ScrollToBottom()
        {
            int RetMinVal = default(int);   // Ret- Return value from GetScrollRange
            int RetMaxVal = default(int);   // Max- Maximum value possible for scroll bar.

            // Only RetMaxVal is used; the minimum is requested because the API returns both.
            GetScrollRange(Handle, (int) ScrollBarTypes.SB_VERT, ref RetMinVal, ref RetMaxVal);

            POINT tP = new POINT(0, RetMaxVal - Height);
            SendMessage(Handle, (int)EMFlags.EM_SETSCROLLPOS, 0, tP);
        }
    }
}
