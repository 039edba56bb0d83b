/*
 * Mails the profile HTML held in session to an address the visitor types in. SendEmail_Click
 * checks the address with isEmail and shows a message through DisplayError on a mismatch. On a
 * match it calls AttemptEmail, which builds the body through BuildEmailBody and FormatBody and
 * sends it with SmtpClient, using the sender address and subject from app settings. Success fills
 * the ErrorMessage literal with a script that closes the window, and a failure fills it with the
 * exception text.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.IO;
using System.Net.Mail;

namespace PhysicianReferral
{
    public class EmailProfile : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected Literal ErrorMessage;
        protected HiddenField EmailHTML;
        protected TextBox EmailAddress;
        protected Button SendEmail;


        protected void Page_Load(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Inlines master.css from the site root in a style element so the mail does not depend on
        /// the site stylesheet; a missing or blank file leaves the style element out.
        /// </summary>
        protected string BuildEmailBody()
        {

            StringBuilder sbBody = new StringBuilder();

            //Add Stylesheet
            string mastercssString = "";
            string mastercss = Server.MapPath("~/master.css");
            if (File.Exists(mastercss))
            {
                using (StreamReader sr = File.OpenText(mastercss))
                {
                    if (sr != null)
                    {
                        mastercssString = sr.ReadToEnd();
                        sr.Close();
                    }
                }
            }


            sbBody.Append("<html>");
            sbBody.Append("<header>");
            if (mastercssString.Trim() != "")
                sbBody.Append("<style>" + mastercssString + "</style>");
            sbBody.Append("</header>");
            sbBody.Append("<body>");
            sbBody.Append(FormatBody());
            sbBody.Append("</body>");
            sbBody.Append("</html>");

            return sbBody.ToString();
        }

        protected string FormatBody()
        {
            // The profile this session was last shown, not the posted copy: the page mails only what the site rendered.
            string ProfileHTML = Convert.ToString(Session["ProfileHTML"]);

            // Only &quot; is decoded, so attribute quotes reach the mail as real quote characters
            // and every other entity stays as stored.
            ProfileHTML = ProfileHTML.Replace("&quot;", "\"");
            // Adds an empty paragraph whose style attribute carries the sender's user agent,
            // attribute-encoded so quotes in it cannot end the attribute early.
            ProfileHTML = ProfileHTML + "<p style='Emailed from client using: " + HttpUtility.HtmlAttributeEncode(Request.ServerVariables["HTTP_USER_AGENT"]) + "'>&nbsp;</p>";

            return ProfileHTML;
        }

        protected void AttemptEmail()
        {
            string toAddress = EmailAddress.Text;
            try
            {
                MailAddress toEmail = new MailAddress(toAddress);
                // A missing app setting indexes to null and ToString throws, and the catch below
                // shows that to the user like any send failure.
                MailAddress fromEmail = new MailAddress(ConfigurationManager.AppSettings["SMTP_SendAs_Email"].ToString());
                using (MailMessage mail = new MailMessage())
                {
                    mail.To.Add(toEmail);
                    mail.From = fromEmail;
                    mail.Subject = ConfigurationManager.AppSettings["SMTP_Default_Subject"].ToString();
                    mail.IsBodyHtml = true;

                    string body = BuildEmailBody();

                    mail.Body = body;

                    using (SmtpClient smtp = new SmtpClient())
                        smtp.Send(mail);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including an address MailAddress rejects, keeps the window open
                // with the exception message, and the early return skips the close script.
                ErrorMessage.Text = "<p>" + ex.Message + "</p>";
                return;
            }

            ErrorMessage.Text = "<script>window.close();</script>";
        }

        protected bool isEmail(string inputEmail)
        {
            string strRegex = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" +
                     @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" +
                     @".)+))([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$";
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(strRegex);
            if (re.IsMatch(inputEmail))
                return true;
            else
                return false;
        }

        protected void DisplayError(string Message)
        {
            Message = "<p class='Error'>" + Message + "</p>";
            ErrorMessage.Text = Message;
        }
        protected void SendEmail_Click(object sender, EventArgs e)
        {
            if (!isEmail(EmailAddress.Text))
            {
                DisplayError("The email address entered was not a valid address.");

            }
            else
                AttemptEmail();
        }
    }
}
