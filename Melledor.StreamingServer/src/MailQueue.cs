/*
 * Sends HTML mail one message at a time through SmtpClient.SendAsync, keeping later messages in
 * the static _sendList queue until the current one completes. The public Send builds the message,
 * the private Send enqueues it and starts delivery only when the queue was empty, and the
 * completion handler disposes the finished message and passes the rest through Send again so the
 * next one starts. All queue access goes through Globals.MyLock on _sendList. A configured SMTP
 * password is treated as DPAPI-protected Base64 and decrypted when a send starts.
 */
using System;

namespace Melledor.StreamingServer
{
  internal class MailQueue
  {
    /// <summary>
    /// Blocks instances; the queue and every entry point are static.
    /// </summary>
    private MailQueue() { }

    /// <summary>
    /// Returns false only when the message couldn't be built; true means it was queued, not
    /// delivered, since sending finishes later and failures are only traced.
    /// </summary>
    public static bool Send(string to, string subject, string body)
    {
        var mailMessage = CreateMailMessage(to, subject, body);
        if (mailMessage != null)
        {
            mailMessage.IsBodyHtml = true;
            Send(mailMessage);
        }
        return mailMessage != null;
    }

    /// <summary>
    /// To.Add throws on an empty or malformed address; the partly built message is then disposed
    /// and null returned, which the public Send reports as false.
    /// </summary>
    private static System.Net.Mail.MailMessage CreateMailMessage(string to, string subject, string body)
    {
        System.Net.Mail.MailMessage mailMessage = null;
        try
        {
            mailMessage = new System.Net.Mail.MailMessage();
            mailMessage.To.Add(to);
            mailMessage.Subject = subject;
            mailMessage.Body = body;
        }
        catch (System.Exception x)
        {
            Program.Trace(System.Diagnostics.TraceLevel.Error, "Failed to create MailMessage: 0x{0:X}", x.HResult);
            mailMessage?.Dispose();
            mailMessage = null;
        }

        return mailMessage;
    }

    /// <summary>
    /// The first entry of _sendList is the message being sent. A count of 1 right after enqueueing
    /// means nothing else was in flight, so this call starts a send; otherwise the message waits
    /// for the completion handler. Queuing A, B and C quickly starts A and leaves B and C waiting
    /// at counts 2 and 3.
    /// </summary>
    private static void Send(System.Net.Mail.MailMessage mailMessage)
    {
        Globals.MyLock(
            _sendList,
            "_sendList",
            () =>
            {
                _sendList.Enqueue(mailMessage);
                if (_sendList.Count.Equals(1))
                {
                    try
                    {
                        // A new client per send takes host, port and credentials from the
                        // application's mail configuration.
                        System.Net.Mail.SmtpClient smtpClient = new System.Net.Mail.SmtpClient();
                        // A configured password is expected to be the Base64 text Protect
                        // produces; if Unprotect throws, the configured credential is used as it
                        // stands.
                        if (smtpClient.UseDefaultCredentials == false)
                        {
                            // need to decrypt the password if we arent using the default credentials
                            System.Net.NetworkCredential netCredentials = smtpClient.Credentials as System.Net.NetworkCredential;
                            if (netCredentials != null)
                            {
                                if (!String.IsNullOrEmpty(netCredentials.Password))
                                {
                                    try
                                    {
                                        Unprotect(netCredentials.Password);
                                        smtpClient.Credentials = new System.Net.NetworkCredential(netCredentials.UserName, Unprotect(netCredentials.Password), netCredentials.Domain);
                                    }
                                    catch
                                    {
                                        // sometimes the settings will write out unencrypted passwords so just ignore the problem
                                    }
                                }
                            }
                        }
                        if (Properties.Settings.Default.EmailSSL)
                        {
                            smtpClient.EnableSsl = true;
                        }
                        smtpClient.SendCompleted += smtpClient_SendCompleted;
                        // The client is passed as user state so the completion handler can detach
                        // it once its message is done.
                        smtpClient.SendAsync(mailMessage, smtpClient);
                    }
                    catch (System.Exception x)
                    {
                        // When starting fails, the just-enqueued message is the only one queued,
                        // so removing it empties the queue and the next Send starts afresh.
                        Program.Trace(System.Diagnostics.TraceLevel.Error, "Failed to send mail : 0x{0:X}", x.HResult);
                        _sendList.Dequeue().Dispose();
                    }
                }
            });
    }

    /// <summary>
    /// Shared by every caller; its first entry is the message currently being sent.
    /// </summary>
    private static System.Collections.Generic.Queue<System.Net.Mail.MailMessage> _sendList = new System.Collections.Generic.Queue<System.Net.Mail.MailMessage>();
    /// <summary>
    /// Runs once per finished send, successful or not, and the message leaves the queue either way;
    /// errors are traced but nothing is retried.
    /// </summary>
    private static void smtpClient_SendCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
    {
      System.Net.Mail.SmtpClient smtpClient = (System.Net.Mail.SmtpClient) e.UserState;
      if (e.Cancelled)
      {
          Program.Trace(System.Diagnostics.TraceLevel.Error, "Cancelled sending notification mail : 0x{0:X}", e.Error.HResult);
      }
      if (e.Error != null)
      {
          Program.Trace(System.Diagnostics.TraceLevel.Error, "Failed to send notification mail : 0x{0:X}", e.Error.HResult);
      }
      Globals.MyLock(_sendList,
          "_sendList",
          () =>
          {
              // With [A, B, C] queued, A is disposed, B and C are copied out and the queue
              // cleared, then Send(B) sees count 1 and starts, and Send(C) waits at count 2.
              if (_sendList.Count > 0)
              {
                  _sendList.Dequeue().Dispose();
                  // Mono frees this client only after the handler returns, so the rest go out again
                  // through Send, in order, on a fresh client.
                  var rest = _sendList.ToArray();
                  _sendList.Clear();
                  foreach (var mailMessage in rest)
                  {
                      Send(mailMessage);
                  }
              }
              // Detaches the static handler from the client taken from UserState, the one that
              // just finished.
              smtpClient.SendCompleted -= smtpClient_SendCompleted;
              smtpClient = null;
          });
    }

    /// <summary>
    /// Encrypts the UTF-16 bytes with Windows DPAPI at machine scope, so the Base64 result can be
    /// decrypted by any account on the same machine but not on another.
    /// </summary>
    private static string Protect(string unprotectedString)
    {
        var passwordBytes = System.Security.Cryptography.ProtectedData.Protect(
            System.Text.Encoding.Unicode.GetBytes(unprotectedString), null, System.Security.Cryptography.DataProtectionScope.LocalMachine);
        return System.Convert.ToBase64String(passwordBytes);
    }

    /// <summary>
    /// Reverses Protect; non-Base64 input throws FormatException and data protected elsewhere
    /// throws CryptographicException, both left to the caller.
    /// </summary>
    private static string Unprotect(string encryptedString)
    {
        var encryptBytes = System.Convert.FromBase64String(encryptedString);
        var decryptedBytes = System.Security.Cryptography.ProtectedData.Unprotect(encryptBytes, null, System.Security.Cryptography.DataProtectionScope.LocalMachine);
        return System.Text.Encoding.Unicode.GetString(decryptedBytes);
    }
  }
}
