using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.Security.AccessControl;

namespace ConfigTool
{
    /// <summary>
    /// Message box with a "don't show again" check box. The user's choice is stored under a
    /// registry value named after the executing assembly and the box.
    /// </summary>
    public static class MessageBoxCheck
    {
        private enum MessageBoxCheckFlags : uint
        {
            MB_OK = 0x00000000,
            MB_OKCANCEL = 0x00000001,
            MB_YESNO = 0x00000004,
            MB_ICONHAND = 0x00000010,
            MB_ICONQUESTION = 0x00000020,
            MB_ICONEXCLAMATION = 0x00000030,
            MB_ICONINFORMATION = 0x00000040
        }

        private enum MessageBoxResult : int
        {
            IDOK = 1,
            IDCANCEL,
            IDYES = 6,
            IDNO
        }

        /// <summary>
        /// Imported by ordinal 185 because shlwapi does not export this function by name on older
        /// Windows. The strings marshal as ANSI, since the import sets no CharSet.
        /// </summary>
        [DllImport("shlwapi.dll", EntryPoint = "#185", ExactSpelling = true)]
        private static extern int SHMessageBoxCheck([In] IntPtr hwnd, [In] String pszText, [In] String pszTitle, [In] MessageBoxCheckFlags uType, [In] int iDefault, [In] string pszRegVal);

        /// <summary>
        /// Shows the box unless the user has suppressed it. bWasShown is false when it was
        /// suppressed, and the result is then Cancel. Only OK, OKCancel and YesNo buttons are
        /// mapped.
        /// </summary>
        public static DialogResult Show(IntPtr parent, String text, String title, MessageBoxButtons buttons, MessageBoxIcon icon, out bool bWasShown)
        {
            int iRet;
            MessageBoxCheckFlags mbcflag;

            bWasShown = false;

            DialogResult RetVal;

            switch (buttons)
            {
                case MessageBoxButtons.OK:
                    mbcflag = MessageBoxCheckFlags.MB_OK;
                    break;
                case MessageBoxButtons.OKCancel:
                    mbcflag = MessageBoxCheckFlags.MB_OKCANCEL;
                    break;
                case MessageBoxButtons.YesNo:
                    mbcflag = MessageBoxCheckFlags.MB_YESNO;
                    break;
                // Any other button set breaks into an attached debugger and falls back to a plain
                // OK box.
                default:
                    if (Debugger.IsAttached)
                        Debugger.Break();
                    mbcflag = MessageBoxCheckFlags.MB_OK;
                    break;
            }

            // Icons with no match here, including None, add no icon flag.
            if ((icon == MessageBoxIcon.Error) || (icon == MessageBoxIcon.Hand) || (icon == MessageBoxIcon.Stop))
            {
                mbcflag |= MessageBoxCheckFlags.MB_ICONHAND;
            }
            else if ((icon == MessageBoxIcon.Warning) || (icon == MessageBoxIcon.Exclamation))	// this is the same as MessageBoxIcon.Exclamation
            {
                mbcflag |= MessageBoxCheckFlags.MB_ICONEXCLAMATION;
            }
            else if (icon == MessageBoxIcon.Question)
            {
                mbcflag |= MessageBoxCheckFlags.MB_ICONQUESTION;
            }
            else if (icon == MessageBoxIcon.Information || icon == MessageBoxIcon.Asterisk)	// this is the same as MessageBoxIcon.Asterisk
            {
                mbcflag |= MessageBoxCheckFlags.MB_ICONINFORMATION;
            }

            // The default of -1 is what comes back when the box is suppressed, which lets that
            // case be told apart below. Each box has its own registry value, named after the
            // assembly, the title and the text, so suppressing one leaves the others shown.
            iRet = SHMessageBoxCheck(parent, text, title, mbcflag, -1, Assembly.GetExecutingAssembly().GetName().Name + "." + title + "." + text);

            if (iRet == -1)
            {
                RetVal = DialogResult.Cancel;
                bWasShown = false;
            }
            else
            {
                bWasShown = true;
                switch (iRet)
                {
                    case (int)MessageBoxResult.IDOK:
                        RetVal = DialogResult.OK;
                        break;
                    case (int)MessageBoxResult.IDCANCEL:
                        RetVal = DialogResult.Cancel;
                        break;
                    case (int)MessageBoxResult.IDYES:
                        RetVal = DialogResult.Yes;
                        break;
                    case (int)MessageBoxResult.IDNO:
                        RetVal = DialogResult.No;
                        break;
                    // Results outside the mapped four break into an attached debugger and are
                    // reported as Cancel.
                    default:
                        if (Debugger.IsAttached)
                            Debugger.Break();
                        RetVal = DialogResult.Cancel;
                        break;
                }
            }

            return RetVal;
        }
    }
}
