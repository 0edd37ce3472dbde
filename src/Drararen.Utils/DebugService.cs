/*
 * Sends debug images and messages from any thread to subscribed handlers, running them on the
 * thread of a control registered through SetUIThreadControl. Until that control is set, or while
 * no handler is subscribed, the display calls return without doing anything. Because of the
 * Conditional("TRACE") attribute, calls to those methods are left out of callers compiled without
 * TRACE. ArrayToStringGeneric separately flattens lists into delimited text.
 */
using System;

using SharpVision;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Diagnostics;


namespace Drararen.Utils
{
    public static class DebugService
    {
        public delegate void DisplayImageDelegate(ImageBuffer image, string caption, bool normalize);
        public delegate void DisplayMessageDelegate(string message);

        static Control m_uiCtrl = null;
        public static void SetUIThreadControl(Control control)
        {
            m_uiCtrl = control;
        }
        [Conditional("TRACE")]
        public static void InvokeOnUIThread(Action action)
        {
            if (m_uiCtrl == null)
                return;

            // Control.Invoke is synchronous, so a worker thread blocks until the UI thread has run
            // the action.
            if (m_uiCtrl.InvokeRequired)
                m_uiCtrl.Invoke(action);
            else
                action();
        }



        static public event DisplayImageDelegate DisplayImageHandler;
        [Conditional("TRACE")]
        public static void DisplayImage(ImageBuffer image, string caption, bool normalize)
        {
            if (m_uiCtrl == null || DisplayImageHandler == null)
                return;

            if (m_uiCtrl.InvokeRequired)
                m_uiCtrl.Invoke(DisplayImageHandler, image, caption, normalize);
            else
                DisplayImageHandler(image, caption, normalize);
        }

        static public event DisplayMessageDelegate DisplayMessageHandler;
        [Conditional("TRACE")]
        public static void DisplayMessage(string message)
        {
			// Frame 1 is the caller of DisplayMessage, so a call from Ns.Worker.Run with "done"
			// yields "Ns.Worker.Run - done". An empty message gets no prefix. The frame is
			// captured before the handler check, even when nothing will be shown.
			StackFrame stackFrame = new StackFrame(1);
			string methodDesc = (message != "") 
				? (stackFrame.GetMethod().DeclaringType.FullName + "." + stackFrame.GetMethod().Name + " - " + message)
				: message;

			if (m_uiCtrl == null || DisplayMessageHandler == null)
                return;

            if (m_uiCtrl.InvokeRequired)
                m_uiCtrl.Invoke(DisplayMessageHandler, methodDesc);
            else
                DisplayMessageHandler(methodDesc);
        }

        public static string ArrayToStringGeneric<T>(IList<T> array, string delimeter)
        {
            string res = "";
            for (int i = 0; i < array.Count; i++)
            {
                // Recursion only happens when an element is itself an IList<T>, such as a nested
                // IList<object> inside an IList<object>. For example, {1, 2} with ", " gives "1,
                // 2", and an empty list gives "".
                if (array[i] is IList<T>)
                    res += ArrayToStringGeneric((IList<T>)array[i], delimeter);
                else
                    res += array[i];

                if (i != array.Count - 1)
                    res += delimeter;
            }
            return res;
        }
    }
}
