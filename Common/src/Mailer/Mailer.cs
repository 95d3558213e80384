/*
 * Collects a subject, a note, three recipient lists and attachment URIs, then hands them to an
 * external mail program. Callers fill the state through the setters and Add methods in any order
 * and then call Send. Send serializes everything into one XML document, writes it as UTF-8 to a
 * new temp file, runs the helper executable with that file's path, and blocks until the helper
 * exits, returning its exit code. State is kept after Send, so Clear is needed before composing
 * another message on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Diagnostics;

namespace Common.Mailer
{
	public class Mailer
	{
		private string m_sSubject;
		private string m_sNote;
		/// <summary>
		/// Kept in insertion order; duplicates are not filtered and each is written out as a
		/// separate entry.
		/// </summary>
		private List<string> m_aTORecipients = new List<string>();
		private List<string> m_aCCRecipients = new List<string>();
		private List<string> m_aBCCRecipients = new List<string>();
		private List<Uri> m_aAttachments = new List<Uri> ();

		public Mailer()
		{
			m_sSubject = "";
			m_sNote = "";
			m_aTORecipients.Clear();
			m_aCCRecipients.Clear();
			m_aBCCRecipients.Clear();
			m_aAttachments.Clear();
		}

		public void Clear()
		{
			m_sSubject = "";
			m_sNote = "";
			m_aTORecipients.Clear();
			m_aCCRecipients.Clear();
			m_aBCCRecipients.Clear();
			m_aAttachments.Clear();
		}

		public void SetSubject(string sSubject)
		{
			m_sSubject = sSubject;
		}

		public void SetNote(string sNote)
		{
			m_sNote = sNote;
		}

		public void AddAttachmentFile(Uri uri)
		{
			m_aAttachments.Add(uri);
		}

		public void AddTORecipient(string sRecipient)
		{
			m_aTORecipients.Add(sRecipient);
		}

		public void AddCCRecipient(string sRecipient)
		{
			m_aCCRecipients.Add(sRecipient);
		}

		public void AddBCCRecipient(string sRecipient)
		{
			m_aBCCRecipients.Add(sRecipient);
		}

		/// <summary>
		/// The document has a mailerfile root with attribute Version 1, then subject, note,
		/// torecipients, ccrecipients, bccrecipients and attachments children in that order. Every
		/// value is a CDATA section, and each list entry becomes its own recipient or attachment
		/// element, so an empty list still yields an empty container element.
		/// </summary>
		public int Send()
		{
			StringWriter sw = new StringWriter();
			XmlTextWriter xtw = new XmlTextWriter(sw);
			xtw.WriteStartElement("mailerfile");
			xtw.WriteAttributeString("Version", "1");
			
				xtw.WriteStartElement("subject");
				xtw.WriteCData(m_sSubject);
				xtw.WriteEndElement();

				xtw.WriteStartElement("note");
				xtw.WriteCData(m_sNote);
				xtw.WriteEndElement();

				xtw.WriteStartElement("torecipients");
				foreach (string sRecipient in m_aTORecipients)
				{
					xtw.WriteStartElement("recipient");
					xtw.WriteCData(sRecipient);
					xtw.WriteEndElement();
				}
				xtw.WriteEndElement();

				xtw.WriteStartElement("ccrecipients");
				foreach (string sRecipient in m_aCCRecipients)
				{
					xtw.WriteStartElement("recipient");
					xtw.WriteCData(sRecipient);
					xtw.WriteEndElement();
				}
				xtw.WriteEndElement();

				xtw.WriteStartElement("bccrecipients");
				foreach (string sRecipient in m_aBCCRecipients)
				{
					xtw.WriteStartElement("recipient");
					xtw.WriteCData(sRecipient);
					xtw.WriteEndElement();
				}
				xtw.WriteEndElement();

				xtw.WriteStartElement("attachments");
				foreach (Uri file in m_aAttachments)
				{
					xtw.WriteStartElement("attachment");
					xtw.WriteCData(file.ToString());
					xtw.WriteEndElement();
				}
				xtw.WriteEndElement();
			xtw.WriteEndElement();

			// Closing flushes the writer so the string buffer holds the complete document before
			// ToString reads it.
			xtw.Close();
			string sContent = sw.ToString();

			// GetTempFileName creates a new empty file with a unique name; FileMode.Create below
			// overwrites it.
			string sTempFile = System.IO.Path.GetTempFileName();
			try
			{
				using (FileStream fs = new FileStream(sTempFile, FileMode.Create, FileAccess.Write))
				{
					using (StreamWriter writer = new StreamWriter(fs, Encoding.UTF8))
					{
						writer.Write(sContent);
					}
				}
			} catch(Exception)
			{
			}

			System.Diagnostics.Process mailer = new System.Diagnostics.Process();
			// A relative path, so the helper is looked up from the process's current directory.
			mailer.StartInfo.FileName = ".\\ashmailer.exe";
			// Quotes keep a temp path containing spaces together as one argument.
			mailer.StartInfo.Arguments = "\"" + sTempFile + "\"";
			mailer.StartInfo.CreateNoWindow = true;
			mailer.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
			mailer.Start();

			// Blocks the calling thread until the helper exits; its exit code is returned as is.
			mailer.WaitForExit();
			return mailer.ExitCode;
		}


	}
}
