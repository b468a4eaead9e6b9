namespace ylands.gui
{
    /// <summary>
    /// The mail server that feedback is sent through. It points at this machine unless the
    /// config or the command line names another.
    /// </summary>
    public class CvarFeedbackSmtpServer : CvarBase<string, CvarFeedbackSmtpServer>
    {
        static CvarFeedbackSmtpServer()
        {
            CvarBase<string, CvarFeedbackSmtpServer>.Setup("feedback.smtpServer", "localhost", false);
        }
    }
}
