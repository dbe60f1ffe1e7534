// Hosts the served fake SMTP server netDumbster on 127.0.0.1 at the given port (default 2525)
// and prints each mail it receives.
using System.Net;
using System.Text;
using netDumbster.smtp;

int port = args.Length > 0 ? int.Parse(args[0]) : 2525;
using var server = Configuration.Configure().WithAddress(IPAddress.Loopback).WithPort(port).Build();
server.MessageReceived += (_, e) =>
{
    var mail = MimeKit.MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(e.Message.Data)));
    Console.WriteLine($"From: {mail.From}\nTo: {mail.To}\nSubject: {mail.Subject}\n\n{mail.TextBody}\n");
};
Console.WriteLine($"SMTP: 127.0.0.1:{port}");
Thread.Sleep(Timeout.Infinite);
