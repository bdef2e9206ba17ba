/*
 * Routes message-box requests to whatever UI subscribes to the ShowMsgBox event, so library code
 * can ask the user questions without touching a form. The static helpers build a MsgBoxEventArgs
 * holding type, text and button set, and raise the event through the singleton. Where a choice is
 * asked, they turn the returned MsgBoxResult into a bool. With no subscriber, or when a handler
 * throws, the result is Unknown, which every bool helper reads as the negative answer.
 */
using System;

namespace Util
{
	public sealed class MsgBoxEventArgs : System.EventArgs
	{
		private readonly MsgBoxType m_type;
		private readonly string m_text;
		private readonly MsgBoxButtons m_buttons;

		/// <summary>
		/// Internal, so only this assembly builds these arguments; handlers only read them.
		/// </summary>
		internal MsgBoxEventArgs(MsgBoxType type, string text, MsgBoxButtons buttons)
		{
			m_type = type;
			m_text = text;
			m_buttons = buttons;
		}

		public MsgBoxType Type
		{
			get { return m_type; }
		}
		public string Text
		{
			get { return m_text; }
		}
		public MsgBoxButtons Buttons
		{
			get { return m_buttons; }
		}
    }

    #region Enumerations
    public enum MsgBoxType
    {
        Information,
        Warning,
        Error,
        FatalError, // this is for catastropic assertion failed errors; after displaying it to the user, we want the program to shut down.
        Question
    }
    public enum MsgBoxButtons
    {
        OK,
        OKCancel,
        RetryCancel,
        YesNo,
        NoYes
    }
    public enum MsgBoxResult
    {
        OK,
        Cancel,
        Retry,
        Yes,
        No,
        Unknown
    }
	#endregion

	public sealed class MsgBox
	{
		static MsgBox()
		{
            // Creates the instance when the type initializes, so the static helpers can use
            // m_instance without calling GetInstance first.
            m_instance = GetInstance();
		}

		#region Constructors
		private MsgBox()
		{
			m_log = LogManager.GetLogger(this.GetType());
		}

		public static MsgBox GetInstance()
		{
			// The lock on the type keeps two threads from both passing the null check and each
			// creating an instance.
			lock(typeof(MsgBox))
			{
				if (m_instance == null)
					m_instance = new MsgBox();
			}

			return m_instance;
        }
        #endregion

        #region MsgBox Event
        /// <summary>
        /// The handler returns the button the user chose. If several handlers are attached,
        /// invoking the event returns the last handler's result.
        /// </summary>
        public delegate MsgBoxResult ShowMsgBoxEventHandler(MsgBoxEventArgs e);
        public event ShowMsgBoxEventHandler ShowMsgBox;
        #endregion

        #region Static functions

        public static void Info(string text)
        {
            m_instance.RaiseShowMsgBox(new MsgBoxEventArgs(MsgBoxType.Information, text, MsgBoxButtons.OK));
        }
        public static void Warning(string text)
        {
            m_instance.RaiseShowMsgBox(new MsgBoxEventArgs(MsgBoxType.Warning, text, MsgBoxButtons.OK));
        }
        public static void Error(string text)
        {
            m_instance.RaiseShowMsgBox(new MsgBoxEventArgs(MsgBoxType.Error, text, MsgBoxButtons.OK));
        }
        /// <summary>
        /// True only for Retry; Cancel or Unknown gives false.
        /// </summary>
        public static bool ErrorRetryCancel(string text)
        {
            return m_instance.RaiseShowMsgBox(new MsgBoxEventArgs(MsgBoxType.Error, text, MsgBoxButtons.RetryCancel)) == MsgBoxResult.Retry;
        }
        public static void FatalError(string text)
        {
            // This sends MsgBoxType.FatalError, so handlers see it as fatal.
            m_instance.RaiseShowMsgBox(new MsgBoxEventArgs(MsgBoxType.FatalError, text, MsgBoxButtons.OK));
        }
        public static bool OKCancel(string text)
        {
            return m_instance.RaiseShowMsgBox(new MsgBoxEventArgs(MsgBoxType.Question, text, MsgBoxButtons.OKCancel)) == MsgBoxResult.OK;
        }
        public static bool YesNo(string text)
        {
            return m_instance.RaiseShowMsgBox(new MsgBoxEventArgs(MsgBoxType.Question, text, MsgBoxButtons.YesNo)) == MsgBoxResult.Yes;
        }
        /// <summary>
        /// Uses the NoYes button set but, like YesNo, returns true only when the result is Yes.
        /// </summary>
        public static bool NoYes(string text)
        {
            return m_instance.RaiseShowMsgBox(new MsgBoxEventArgs(MsgBoxType.Question, text, MsgBoxButtons.NoYes)) == MsgBoxResult.Yes;
        }
        
        #endregion

        #region Event wrappers

        private MsgBoxResult RaiseShowMsgBox(MsgBoxEventArgs e)
        {
            try
            {
                if (ShowMsgBox != null)
                    return ShowMsgBox(e);
            }
            catch (Exception ex)
            {
                // The exception is logged at Catastrophic and swallowed, so the caller receives
                // Unknown.
                m_log.Catastrophic("RaiseShowMsgBox", "Failed to raise ShowMsgBox event", ex);
            }

            return MsgBoxResult.Unknown;
        }
	
        #endregion

        #region Variables
        private readonly Log m_log;
		private static MsgBox	m_instance;
		#endregion
	}
}
