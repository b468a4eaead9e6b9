/*
 * Collects player feedback in two modes and emails it. Basic mode takes fun, performance and
 * visuals ratings, accepted once per minor game version and tracked in PlayerPrefs. Advanced mode
 * adds a description, an optional reply address, a screenshot, and system info with a gzipped log.
 * OnSendPressed validates the address, then builds an HTML body and subject from the current mode,
 * toggles and ratings. SendFeedback then gathers attachments and hands everything to
 * SendFeedbackEmail, which sends over SMTP asynchronously. The ratings are set by the button
 * callbacks and read only when sending.
 */
namespace ylands.gui {
    using UnityEngine;
    using UnityEngine.UI;
    using ylands;
    using System.Net;
    using System.Net.Mail;
    using IO = System.IO;
    using Compression = Unity.IO.Compression;
    using System;

    public class CGUIPanelFeedback : CGUIPanel, InputSink {

        public GameObject m_BasicPanel;
        public GameObject m_AdvancedPanel;
        public GameObject m_AdvancedButton;
        public GameObject m_BasicButton;
        public Text m_BasicHeader;

        public CGUIPanelIngMenuTop m_IngameMenuTop;

        public Toggle m_AddSystemInfo;
        public Toggle m_AddScreenShot;

        public Toggle m_TypeGeneral;
        public Toggle m_TypeGameplay;
        public Toggle m_TypeFramerate;
        public Toggle m_TypeTechnical;

        public InputField m_Desc;
        public InputField m_Email;

        public CanvasGroup m_FacesCanvas;
        public GameObject m_SendButtonBasic;
        public GameObject m_SendButtonAdvanced;
        public GameObject m_BasicNote;

        public Text m_CharCount;

        // Attached info
        private EQuality m_Fun;
        private EQuality m_Perf;
        private EQuality m_Vis;

        private EFeedbackType m_ActiveFeedback;

        public enum EFeedbackType {
            BASIC,
            ADVANCED,
        }

        public enum EQuality {
            NOT_DEF,
            GOOD,
            NEUTRAL,
            BAD,
        }

        // Use this for initialization
        protected override void OnInit() {
            base.OnInit();
        }

        
        bool InputSink.HasCursor {
            get { return true; }
        }

        /// <summary>
        /// The close action cancels the panel and consumes the input; anything else returns false
        /// so other sinks can handle it.
        /// </summary>
        public bool ProcessInput(FrameInput input) {
            if (input.EvtDown(ActionTrigger.ABSTRACT_CLOSE)) {
                OnCancelPressed();
                return true;
            }

            return false;
        }

        public void OnFocusChange(InputSinkFocusChange change) {
        }

        /// <summary>
        /// The mode is chosen on every open, and YGUICanvas is told about both opening and closing.
        /// </summary>
        protected override void OnOpenOrClose(bool open) {
            base.OnOpenOrClose(open);
            if (open) {
                // Check if starter feedback was already sent to us for this version.
                if (BasicFeedbackSent()) {
                    ShowAdvancedPressed(); // Bypass basic feedback if already filled in.
                } else { // Default
                    ShowBasicPressed();
                }
            }

            YGUICanvas.OnFeedbackPanelToggled(open);
        }

        /// <summary>
        /// Only the minor version number is stored and compared, so the major version plays no
        /// part. The default "0" counts as sent only when the current minor is 0. int.Parse throws
        /// on a non-integer string, and this class only ever stores the minor version's ToString.
        /// </summary>
        bool BasicFeedbackSent() {
            string lastVerSent = PlayerPrefs.GetString("lastGenFeebackSentForVer", "0");

            int lastVerSentInt = int.Parse(lastVerSent);
            return (lastVerSentInt == GameVersion.CurrentVersionMinor);
        }

        void RefreshBasic() {
            LanguageManager langMan = LanguageManager.Instance;
            int minor = GameVersion.CurrentVersionMinor;
            int major = GameVersion.CurrentVersionMajor;

            if (BasicFeedbackSent()) {
                m_BasicHeader.text = langMan.GetTextValue("gui.ingame.feedbackMenu.basic.hintInactive");
                m_FacesCanvas.alpha = 0.25f;
                m_FacesCanvas.blocksRaycasts = false;
                m_BasicNote.SetActive(false);
            } else {
                // With major 1 and minor 5, the header gets "1.05 " followed by the localized text
                // for key "gameVersion.update.5".
                m_BasicHeader.text = langMan.GetTextValue("gui.ingame.feedbackMenu.basic.hint")
                    + "\n" + string.Format("{0}.{1:D2} ", major, minor) + langMan.GetTextValue("gameVersion.update." + minor);
                m_FacesCanvas.alpha = 1;
                m_FacesCanvas.blocksRaycasts = true;
                m_BasicNote.SetActive(true);
            }

            m_SendButtonBasic.SetActive(!BasicFeedbackSent());
        }

        public void ShowBasicPressed() {
            m_BasicPanel.SetActive(true);
            m_AdvancedPanel.SetActive(false);

            m_ActiveFeedback = EFeedbackType.BASIC;
            m_SendButtonBasic.GetComponent<Button>().interactable = !BasicFeedbackSent();
            SelectIntialControl(m_SendButtonBasic);
            ResetListenersAndButtons();

            RefreshBasic();
        }

        public void ShowAdvancedPressed() {
            m_BasicPanel.SetActive(false);
            m_AdvancedPanel.SetActive(true);

            m_ActiveFeedback = EFeedbackType.ADVANCED;
            m_SendButtonAdvanced.SetActive(true);
            SelectIntialControl(m_SendButtonAdvanced);
            ResetListenersAndButtons();
            RefreshCharCountText();
        }

        public void OnEmailEditDone() {
            ValidateEmailAddress();
        }

        /// <summary>
        /// A blank or whitespace-only address passes, and feedback then goes out anonymously. An
        /// invalid one shows a warning and returns false, which blocks OnSendPressed.
        /// OnEmailEditDone ignores the result and only shows the warning.
        /// </summary>
        bool ValidateEmailAddress() {
            if (StringUtil.IsNullOrWhitespaces(m_Email.text)) {
                return true; // Intentionally left blank
            }

            if (m_Email.text.IsEmailAddress()) {
                return true;
            }
            g.ShowWarning(ylands.g.LangManager.GetTextValue("gui.ingame.feedbackMenu.advanced.email.invalid"));
            return false;
        }

        public void OnSendPressed() {
            if (!ValidateEmailAddress()) {
                return;
            }

            bool sentFaces = false;

            string body = string.Empty;

            if (!string.IsNullOrEmpty(m_Desc.text)) {
                body += "<i>" + m_Desc.text + "</i><br><br><br>";
                if (string.IsNullOrEmpty(m_Email.text)) {
                    body += "written by <color=\"red\"><i>Anonymous</font></i>";
                } else {
                    body += "written by <b><font color=\"blue\"><a href= \"mailto:" + m_Email.text + "\">" + m_Email.text + "</a></b></font></i>";
                }
                body += "<br><br><br>";
            }

            // The ratings block is included, and the version marked as sent, in two cases. One is
            // sending from basic mode when not yet sent; the other is any rating having been set.
            // So advanced feedback with ratings also disables basic feedback for this minor
            // version.
            if ((!BasicFeedbackSent() && m_ActiveFeedback == EFeedbackType.BASIC) ||
                m_Fun != EQuality.NOT_DEF || m_Perf != EQuality.NOT_DEF || m_Vis != EQuality.NOT_DEF) {
                sentFaces = true;
                body += BasicFeedback() + "<br><br><br>";
                PlayerPrefs.SetString("lastGenFeebackSentForVer", GameVersion.CurrentVersionMinor.ToString());
            }

            if (m_ActiveFeedback == EFeedbackType.ADVANCED) {
                body += "<b>Image attached:</b> " + BoolToString(m_AddScreenShot.isOn) + "<br>";
                body += "<b>Sysinfo attached:</b> " + BoolToString(m_AddSystemInfo.isOn) + "<br>";

                if (m_AddSystemInfo.isOn) {
                    body += "<br><br><b>System info:</b><br><br>" + GetSysInfoText();
                }
            }

            // Basic mode always gives "FEEDBACK: Basic". In advanced mode, a description plus a
            // screenshot gives "FEEDBACK: description  screenshot", with two spaces from the
            // trailing space after "description".
            string subject = "FEEDBACK:";
            if (m_ActiveFeedback == EFeedbackType.BASIC) {
                subject += " Basic";
            } else {
                if (!string.IsNullOrEmpty(m_Desc.text)) {
                    subject += " description ";
                }
                if (sentFaces) { subject += " faces"; }
                if (m_AddSystemInfo.isOn) { subject += " sysinfo"; }
                if (m_AddScreenShot.isOn) { subject += " screenshot"; }
            }

            SendFeedback(subject, body);
        }

        string BoolToString(bool value) {
            return value ? "YES" : "NO";
        }

        string BasicFeedback() {
            return "<b>Fun:</b> " + QualityToString(m_Fun)
                + "<br><b>Performance:</b> " + QualityToString(m_Perf)
                + "<br><b>Visuals:</b> " + QualityToString(m_Vis);
        }

        string QualityToString(EQuality quality) {
            switch (quality) {
                case EQuality.BAD:     return "<font color=\"red\">BAD</font>";
                case EQuality.NEUTRAL: return "<font color=\"orange\">NEUTRAL</font>";
                case EQuality.GOOD:    return "<font color=\"green\">GOOD</font>";
                default:               return "<font color=\"grey\">-NOT STATED-</font>";
            }
        }

        /// <summary>
        /// Unity reports memory in MB and clock speed in MHz. Memory uses integer division, so 8192
        /// MB shows as "8GB", while 3400 MHz shows as "3.4GHz".
        /// </summary>
        string GetSysInfoText() {
            return "Device type: " + SystemInfo.deviceType
                + "<br>OS: " + SystemInfo.operatingSystem
                + "<br>CPU type: " + SystemInfo.processorType + " (" + SystemInfo.processorCount + "x " + (SystemInfo.processorFrequency / 1000f) + "GHz)"
                + "<br>System memory: " + SystemInfo.systemMemorySize / 1000 + "GB"
                + "<br>Motherboard: " + SystemInfo.deviceModel
                + "<br>GPU name: " + SystemInfo.graphicsDeviceName + " (id:" + SystemInfo.graphicsDeviceID + "/" + SystemInfo.graphicsMemorySize / 1000 + "GB/" + SystemInfo.graphicsDeviceType + ")"
                + "<br>DirectX: " + SystemInfo.graphicsDeviceVersion
                + "<br>GPU multithreading: " + SystemInfo.graphicsMultiThreaded
                + "<br>Shader level: " + SystemInfo.graphicsShaderLevel
                + "<br>Max. texture size: " + SystemInfo.maxTextureSize + "px"
                + "<br>Supports instancing: " + BoolToString(SystemInfo.supportsInstancing);
        }

        /// <summary>
        /// The first checked toggle wins, in the order general, gameplay, technical, framerate. The
        /// technical toggle maps to "PERFORMANCE".
        /// </summary>
        string GetTypeText() {
            if (m_TypeGeneral.isOn) { return "GENERAL"; }
            if (m_TypeGameplay.isOn) { return "GAMEPLAY"; }
            if (m_TypeTechnical.isOn) { return "PERFORMANCE"; }
            if (m_TypeFramerate.isOn) { return "FRAMERATE"; }
            return "<color=red>!UNDEFINED!</color>";
        }

        /// <summary>
        /// Attachments are gathered only in advanced mode. The screenshot is the one YGUIIngameMenu
        /// already captured, encoded as JPG at quality 90. The log is copied over any earlier copy,
        /// the copy is read and then compressed; if the log file is absent, no log is attached.
        /// </summary>
        void SendFeedback(string subject, string body) {
            byte[] screenshot = null;
            byte[] singleLog = null;

            if (m_ActiveFeedback == EFeedbackType.ADVANCED) {
                if (m_AddScreenShot.isOn) {
                    screenshot = CSingleton<YGUIIngameMenu>.Instance.CapturedScreenshot.EncodeToJPG(90);
                }
                if (m_AddSystemInfo.isOn) {
                    string logPath = Application.dataPath + "/output_log.txt";
                    string logCopyTempPath = Application.dataPath + "/output_log_copied";
                    
                    Debug.Log("Log file path: " + logPath);

                    if (IO.File.Exists(logPath)) {
                        IO.File.Copy(logPath, logCopyTempPath, true);
                        singleLog = IO.File.ReadAllBytes(logCopyTempPath);
                        singleLog = Compress(singleLog);
                    }
                }
            }

            SendFeedbackEmail(subject, body, screenshot, singleLog);
            // The chat notice and the return to the previous panel happen right after the send is
            // started, not after it completes.
            CChat.Instance.AddChatEntry(CChat.SystemMessage(ylands.g.LangManager.GetTextValue("general.message.feedbackSent")));

            g.PanelManager.GoBackInPanelSuccession();
        }

        /// <summary>
        /// leaveOpen is true so that disposing the GZipStream, which writes its final block, leaves
        /// the MemoryStream readable for ToArray.
        /// </summary>
        byte[] Compress(byte[] raw) {
            using (System.IO.MemoryStream memory = new System.IO.MemoryStream()) {
                using (Compression.GZipStream gzip = new Compression.GZipStream(memory, Compression.CompressionMode.Compress, true)) {
                    gzip.Write(raw, 0, raw.Length);
                }
                return memory.ToArray();
            }
        }

        public void OnDescTexChanged() {
            RefreshCharCountText();
        }

        void RefreshCharCountText() {
            // The count is shown as length over limit, for example "12/500".
            m_CharCount.text = m_Desc.text.Length + "/" + m_Desc.characterLimit;
        }

        /// <summary>
        /// The first line of the FeedbackEmail asset serves as the To address and the credential
        /// user name. The asset is split on all three line-ending forms so that line carries no
        /// stray "\r". The password comes from the "feedback.smtpPassword" config key; the server,
        /// port and SSL setting come from cvars.
        /// </summary>
        void SendFeedbackEmail(string subject, string body, byte[] jpgAttachment, byte[] logAttachment) {
            TextAsset feedbackEmail = Base.Assets.AssetManager.Instance.Load("FeedbackEmail") as TextAsset;

            string[] seperator = new string[] { "\r\n", "\r", "\n" };
            string[] lines = feedbackEmail.text.Split(seperator, StringSplitOptions.None);
            string sender = lines[0];
            string password = GameConfig.GetString("feedback.smtpPassword", string.Empty);
            var smtpClient = new SmtpClient(CvarFeedbackSmtpServer.Value) {
                Port = CvarFeedbackSmtpPort.Value,
                DeliveryMethod = SmtpDeliveryMethod.Network,
                UseDefaultCredentials = false,
                EnableSsl = CvarFeedbackSmtpSsl.Value,
                Credentials = new NetworkCredential(sender, password),
            };

            // With no address entered, the sender address is also used as From and Sender.
            string usrMail = m_Email.text.Trim() == string.Empty ? sender : m_Email.text.Trim();

            try {
                MailMessage mail = new MailMessage(usrMail.Trim(), sender.Trim());

                mail.Subject = "[DEV] " + subject;
                mail.Body = body;
                mail.IsBodyHtml = true;
                mail.Sender = new MailAddress(usrMail);

                if (jpgAttachment != null) {
                    mail.Attachments.Add(new Attachment(new IO.MemoryStream(jpgAttachment), "Screenshot.jpg"));
                }
                if (logAttachment != null) {
                    mail.Attachments.Add(new Attachment(new IO.MemoryStream(logAttachment), "output_log.gz"));
                }

                // The mail and client are disposed only once the asynchronous send completes. If
                // building the message throws, the catch disposes the client instead.
                smtpClient.SendCompleted += (o, e) => {
                    if (e.Error == null) { Debug.Log("Feedback mail: Success"); } else { Debug.LogError(e.Error.Message); }
                    mail.Dispose();
                    smtpClient.Dispose();
                };
                smtpClient.SendAsync(mail, "Send feedback");
            }
            catch (Exception ex) {
                Debug.LogError(ex.Message);
                smtpClient.Dispose();
            }
        }

        // Those OnClick callbacks cannot be lambdas.
        public void OnFunGoodPressed() {
            // A rating stays set until another button changes it; any rating other than NOT_DEF
            // makes OnSendPressed include the ratings block.
            m_Fun = EQuality.GOOD;
        }

        public void OnFunNeutralPressed() {
            m_Fun = EQuality.NEUTRAL;
        }

        public void OnFunBadPressed() {
            m_Fun = EQuality.BAD;
        }

        public void OnPerformanceGoodPressed() {
            m_Perf = EQuality.GOOD;
        }

        public void OnPerformanceNeutralPressed() {
            m_Perf = EQuality.NEUTRAL;
        }

        public void OnPerformanceBadPressed() {
            m_Perf = EQuality.BAD;
        }

        public void OnVisualsGoodPressed() {
            m_Vis = EQuality.GOOD;
        }

        public void OnVisualsNeutralPressed() {
            m_Vis = EQuality.NEUTRAL;
        }

        public void OnVisualsBadPressed() {
            m_Vis = EQuality.BAD;
        }

        public void OnCancelPressed() {
            g.PanelManager.GoBackInPanelSuccession();
        }

    }
}
