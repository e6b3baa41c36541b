// Stand-in for the mail server the site was written for: an SMTP listener on 127.0.0.1 that writes each
// mail it is sent into a folder as an .eml file. (Mono's SmtpClient ignores SpecifiedPickupDirectory in
// web.config, so the site sends over SMTP to this.) Usage: mono MailPickup.exe PORT FOLDER
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

class MailPickup
{
    static void Main(string[] args)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        while (true)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                try { Serve(client.GetStream(), args[1]); }
                catch (IOException) { }
            }
        }
    }

    static void Serve(Stream stream, string folder)
    {
        StreamReader reader = new StreamReader(stream);
        StreamWriter writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
        writer.WriteLine("220 MailPickup");
        string line;
        while ((line = reader.ReadLine()) != null)
        {
            string verb = line.Split(' ')[0].ToUpperInvariant();
            if (verb == "QUIT")
            {
                writer.WriteLine("221 Bye");
                return;
            }
            if (verb == "DATA")
            {
                writer.WriteLine("354 End with <CRLF>.<CRLF>");
                StringWriter mail = new StringWriter();
                while ((line = reader.ReadLine()) != ".")
                    mail.WriteLine(line.StartsWith(".") ? line.Substring(1) : line);
                File.WriteAllText(Path.Combine(folder, Guid.NewGuid() + ".eml"), mail.ToString());
            }
            // Every other command gets 250 OK, even unknown ones, which an SMTP server answers
            // with 500.
            writer.WriteLine("250 OK");
        }
    }
}
