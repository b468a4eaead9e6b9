namespace ylands.gui
{
    /// <summary>
    /// The port of the feedback mail server (feedback.smtpServer).
    /// </summary>
    public class CvarFeedbackSmtpPort : CvarBase<int, CvarFeedbackSmtpPort>
    {
        static CvarFeedbackSmtpPort()
        {
            CvarBase<int, CvarFeedbackSmtpPort>.Setup("feedback.smtpPort", 587, false);
        }
    }
}
