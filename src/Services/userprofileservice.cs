/*
 * Loads one pet by id. It also mails an exception's full text to the admin address named in
 * appSettings, sending through SmtpClient with its configured settings.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net.Mail;

/// <summary>
/// A user's pets, and the mail to the site's admin when something fails.
/// </summary>
public class userprofileservice
{
    public Pet getpetbyid(string id)
    {
        // int.Parse throws on a null or non-numeric id before any connection opens. An unknown id
        // gives null.
        int petId = int.Parse(id);
        using (PetDataContext dataContext = new PetDataContext())
        {
            return dataContext.Pets.FirstOrDefault(p => p.id == petId);
        }
    }

    public static void Sendemailwithexception(Exception ex)
    {
        MailAddress admin = new MailAddress(ConfigurationManager.AppSettings["AdminMailAddress"],
                                            ConfigurationManager.AppSettings["AdminMailAddressName"]);
        MailMessage mailMessage = new MailMessage(admin, admin);
        // Line breaks are replaced because a mail subject must stay on one header line.
        mailMessage.Subject = "MyPetAppointments error: " + ex.Message.Replace('\r', ' ').Replace('\n', ' ');
        mailMessage.Body = ex.ToString();
        new SmtpClient().Send(mailMessage);
    }
}
