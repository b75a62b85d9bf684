/*
 * Captures one trace entry (message, severity, event id, UTC creation time and extra detail) and
 * renders it to the console, the Windows event log, email, a message box or an XML-like log file.
 * The exception constructor flattens an exception into Text and a multi-line AdditionalInfo
 * string, so every writer only calls ToString on it. Each writer formats the same fields on its
 * own. In verbose mode, each writer also appends a call-stack listing that _MakeStackString
 * captures at write time. File output expects a stream whose content ends with the closing
 * TraceEntries tag, and the writer closes that stream itself.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

using TM1APINet;
using RenneNia;

namespace ESManager
{
	/// <summary>
	/// Summary description for ESTrace.
	/// </summary>
	public class ESTraceItem
	{
		#region Constructors
		public ESTraceItem( string sText="", EventLogEntryType eType=EventLogEntryType.Error, object additionalInfo = null, int nEventID = 0)
		{
			Text = sText;
			Type = eType;
			EventID = nEventID;
			Time = DateTime.UtcNow;
			AdditionalInfo = additionalInfo;
		}

		public ESTraceItem( Exception e, string sText=null, EventLogEntryType eType=EventLogEntryType.Error, object additionalInfo = null, int nEventID = 0)
		{
			// A null exception returns before any assignment. Text and AdditionalInfo then stay
			// null, Time stays DateTime.MinValue and Type keeps the enum's zero value, for which
			// ErrorTypeToString yields null.
			if ( e == null)
			{
				return;
			}
			// Put the text passed in, if any, in front of the message of the exception.
			if (sText != null)
			{
				// The newline separates the caller's text from the exception message. With a null
				// sText, Text is still null and the += below treats it as empty.
				Text = sText + Environment.NewLine;
			}
			string sInnerException = "";

			Text += TM1APINetManager.GetUnwrappedMessageText(e);
		
			Type = eType;
			EventID = nEventID;
			Time = DateTime.UtcNow;

			// TargetSite is the method that threw; a null TargetSite concatenates as empty text.
			string additional = "Source = " + e.Source + Environment.NewLine + "Target = " + e.TargetSite;

			if ( !string.IsNullOrEmpty(e.StackTrace))
				additional += Environment.NewLine + "StackTrace = " + e.StackTrace;
			// The helper gathers the inner exceptions under this prefix, and its text is added
			// only when it is non-empty.
			sInnerException = TM1APINetManager.GeExceptionMessageRecurse(e.InnerException , "InnerException = " ,true );
			if ( !string.IsNullOrEmpty(sInnerException))
				additional += Environment.NewLine + sInnerException;
            if (e.Data != null && e.Data.Keys != null)
            {
                foreach (var curKey in e.Data.Keys)
                {                
                    if (curKey != null)
                    {
                        // The value is looked up by the key's string form. An entry whose key is
                        // not a string may find no value this way, and the null check then skips
                        // it.
                        object curO = e.Data[curKey.ToString()];
                        if (curO != null)
                        {
                            additional += Environment.NewLine + curKey.ToString() + ": " + curO.ToString();
                        }
                   }
                }
            }
			// The caller's extra object is reduced to its ToString text and appended last. In this
			// constructor AdditionalInfo therefore ends up a string, never the original object.
			if ( additionalInfo != null)
			{
				object addIt = additionalInfo as object;
				if ( addIt != null)
					additional += Environment.NewLine + addIt.ToString();
			}

			AdditionalInfo = additional;
		}

		#endregion Constructors

		#region Methods
		public void WriteToConsole( bool bVerbose = true)
		{
			Console.WriteLine();
			Console.Write("ESTrace : ");
			Console.WriteLine( ESTraceItem.ErrorTypeToString(Type) );
			// Time is printed as a Windows file time: the count of 100-nanosecond ticks since 1601
			// UTC, not a readable date.
			Console.WriteLine( Time.ToFileTimeUtc());
			Console.WriteLine("ThreadID : " + ThreadID );
			Console.WriteLine( Text );
			Console.WriteLine( EventID );
			if ( bVerbose )
			{
				if ( AdditionalInfo != null)
					Console.WriteLine( AdditionalInfo.ToString() );
				Console.Write( _MakeStackString() );
			}
		}
		
		public void WriteToEventLog( string sApplication, string sLogName, bool bVerbose = true)
		{
			try
			{
				// Create event source and log if they don't already exist.
				if( !EventLog.SourceExists(sApplication) )
					EventLog.CreateEventSource(sApplication,  sLogName);

				string sMessage = Text + Environment.NewLine + "Thread ID : " + ThreadID;
				if ( bVerbose )
				{
					if ( AdditionalInfo != null)
						sMessage += Environment.NewLine + AdditionalInfo.ToString();
					sMessage += Environment.NewLine + _MakeStackString();
				}
				// WriteEntry rejects an EventID outside 0 to 65535, and creating a source normally
				// needs administrative rights. Either failure lands in the empty catch, and the
				// entry is lost.
				EventLog.WriteEntry(sApplication, sMessage, Type, EventID );
			}
			catch(Exception)
			{
				// Just eat it for now.
			}
		}

		public bool WriteToEmail(EmailInfo email, bool bVerbose = true)
		{
			if ( email != null )
			{
				try
				{
					// Initialize with some starting point.
					email.SuccessSubject = email.ErrorSubject + " : " + ErrorTypeToString(Type);
					// Before this entry is appended, a first email is sent with the error subject
					// plus the type name and the body accumulated so far.
					email.SuccessBody = email.ErrorBody;
					email.SendSuccessEmail();

					// Now we can mess with the body.
					string temp = this.Text;
					// A two-tab indent follows each newline in the text, so continuation lines
					// line up inside the TraceEntry block.
					temp = temp.Replace("\n", Environment.NewLine + "\t\t" );
					string email_body = Environment.NewLine;

					email_body += "\t<TraceEntry>"  + Environment.NewLine ;
					email_body += "\t\t" + Time.ToString() + " : " + temp + Environment.NewLine;
					email_body += "\t\tEntry Type : " + ErrorTypeToString(Type) + Environment.NewLine;
					email_body += "\t\tEventID : " + EventID.ToString() + Environment.NewLine ;
					email_body += "\t\tThreadID : " + ThreadID + Environment.NewLine;
					if ( bVerbose )
					{
						if ( AdditionalInfo != null)
						{
							temp = this.AdditionalInfo.ToString();
							temp = temp.Replace("\n", Environment.NewLine + "\t\t");
							email_body += "\t\tAdditional Info : " + temp + Environment.NewLine;
						}
						email_body += "\t\t<StackTrace>" + Environment.NewLine;
						email_body += _MakeStackString();
						email_body += "\t\t</StackTrace>"  + Environment.NewLine;
					}
					email_body += "\t</TraceEntry>" + Environment.NewLine;

					email_body += "</TraceEntries>";

					// ErrorBody is appended to, not replaced, so an EmailInfo shared across calls
					// carries every earlier entry into each later email.
					email.ErrorBody += email_body;
					email.SendErrorEmail();
					// True means both sends returned. A null email or any exception yields false.
					return true;
				}
				catch( Exception )
				{
				}
			}
			return false;
		}

		/// <summary>
		/// Assumes e is not null; Data keys and values of any type are written with ToString.
		/// </summary>
		public bool WriteToEmail(EmailInfo email, Exception e, bool bVerbose = true)
		{
			if ( email != null )
			{
				try
				{
					// Initialize with some starting point.
					email.SuccessSubject = email.ErrorSubject + " : " + ErrorTypeToString(Type);
					// This overload sends Text as the success body and builds the error body from
					// the given exception; the item's Time is not included.
					email.SuccessBody = Text;
					email.SendSuccessEmail();
					// Now we can mess with the body.
					string email_body = Text + Environment.NewLine;
					email_body += "Source: " + e.Source + Environment.NewLine;
					email_body += "Message: " + e.Message + Environment.NewLine;
					if ( bVerbose )
					{
						if ( AdditionalInfo != null)
							email_body += AdditionalInfo.ToString() + Environment.NewLine;
						email_body += "Stack Trace: " + e.StackTrace + Environment.NewLine;
						if ( e.Data != null )
						{
							foreach (object key in e.Data.Keys)
							{
								// Keys and values are concatenated by their ToString text; a null
								// value prints as empty.
								email_body += key + ": " + e.Data[key] + Environment.NewLine;
							}
						}
					}
					email.ErrorBody += email_body;
					email.SendErrorEmail();
					return true;
				}
				catch( Exception )
				{
				}
			}
			return false;
		}

		public DialogResult WriteToMessageBox( bool bVerbose = true, MessageBoxButtons btn = MessageBoxButtons.OK, string sTitle ="Trace Message")
		{
			string message = Text;
			if ( bVerbose )
			{
				if ( AdditionalInfo != null)
					message += Environment.NewLine + AdditionalInfo.ToString();
				message += Environment.NewLine + _MakeStackString();
			}
			MessageBoxIcon mbi = MessageBoxIcon.Information;
			// Error maps to the error icon, Warning and FailureAudit map to the warning icon, and
			// every other type maps to information.
			if ( Type == EventLogEntryType.Error ) 
				mbi = MessageBoxIcon.Error;
			else if (( Type == EventLogEntryType.Warning ) || ( Type == EventLogEntryType.FailureAudit ))
				mbi = MessageBoxIcon.Warning;

			// MessageBox.Show blocks the calling thread until the user closes the box.
			return MessageBox.Show( message, sTitle, btn, mbi, MessageBoxDefaultButton.Button1);
		}

		/// <summary>
		/// Write the one trace item.
		/// expectation is the in stream is point to the tail right before the close of the 
		/// TraceEntries element.
		/// </summary>
		/// <param name="fs">An FileStream that it presumed to be open and writeable.</param>
		public bool WriteToFile(FileStream fs, bool bVerbose = true)
		{
			
			try
			{
				if( fs != null && fs.CanWrite && fs.CanSeek )
				{
					// Write the Text to the end of the file instead of the begining.
					int offset = -"</TraceEntries>".Length;
					// offset is minus the 15 characters of the closing tag, which is ASCII, so it
					// is also 15 bytes in Encoding.Default. For a 200-byte file the seek lands on
					// byte 185. The entry then overwrites the old closing tag and ends with a new
					// one, keeping a single root element.
					if (fs.Length >= -offset) 
					{
						fs.Seek( offset, SeekOrigin.End );
					} 
					else if (fs.Length == 0) 
					{
						// For a new entry, the tag will need to be written before any trace info could be seen.
						byte[] byArr = System.Text.Encoding.Default.GetBytes ( "<TraceEntries>" + Environment.NewLine );
						// An empty file gets only an opening tag. A file of 1 to 14 bytes gets
						// neither the seek nor a tag, so writing starts at the stream's current
						// position.
						fs.Write(byArr, 0, byArr.Length);
					}

					string temp = Text.Replace("\n", Environment.NewLine + "\t\t" );
					// The timestamp attribute uses local time at writing, not the item's UTC Time.
					string msg = "\t<TraceEntry Timestamp=\"" + DateTime.Now.ToString() + "\">" + Environment.NewLine;
					msg += "\t\t<Type>" + ErrorTypeToString(Type) + "</Type>" + Environment.NewLine;
					msg += "\t\t<Message>" + temp + "</Message>" + Environment.NewLine;
					if ( bVerbose )
					{
						if ( AdditionalInfo != null)
						{
						string addTemp = AdditionalInfo.ToString();
							if ( !string.IsNullOrEmpty(addTemp))
							{
								addTemp = addTemp.Replace("\n", Environment.NewLine + "\t\t\t" );
								msg += "\t\t<AdditionalInfo>" + Environment.NewLine;
								msg += "\t\t\t" + addTemp + Environment.NewLine ;
								msg += "\t\t</AdditionalInfo>" + Environment.NewLine;
							}
						}
						msg += "\t\t<StackTrace>" + Environment.NewLine;
						msg += _MakeStackString();
						msg +=  "\t\t</StackTrace>"  + Environment.NewLine ;

					}
					msg += "\t</TraceEntry>" + Environment.NewLine ;
					msg += "</TraceEntries>";

					byte[] buff = System.Text.Encoding.Default.GetBytes( msg );
					fs.Write( buff, 0, buff.Length );
					fs.Flush();
					// The stream is disposed on success, so a caller cannot reuse it and must open
					// a new one for the next item.
					fs.Dispose();
					fs.Close();
					return true;
				}
			}
			catch( Exception)
			{
				// An exception also closes the stream. If fs fails the null, CanWrite or CanSeek
				// test instead, false is returned and a non-null stream is left open.
				if ( fs != null )
				{
					fs.Flush();
					fs.Dispose();
					fs.Close();
				}
			}
			return false;
		}

		private string _MakeStackString()
		{
			string method_name = "";
			// The stack is captured on every call, so the listing shows the path into the calling
			// write method, not where the item was created.
			StackTrace st = new StackTrace(true);
			StackFrame[] stackFrames = st.GetFrames();
			int count = 0;
			// The skipped frames include this method and the write method that called it. A stack
			// of four frames or fewer yields an empty string.
			foreach (StackFrame frame in stackFrames)
			{
				count++;
				if ( count > 4 )// We do not care about the first 4 frames
				{
					method_name += "\t\t\tMethod Name : " + frame.GetMethod().ToString() + Environment.NewLine ; // write the method name 
				}							     // for the particular StackTrace
			}
			return method_name;
		}
		#endregion Methods

		#region Utilities
		public static string ErrorTypeToString( EventLogEntryType eType)
		{
			// Enum.GetName returns null for a value with no named member, such as the zero value
			// left by the null-exception constructor.
			return Enum.GetName( typeof( EventLogEntryType), eType );
		}
		#endregion Utilities

		#region Overrides
		public override string ToString()
		{
			return Text;
		}
		#endregion Overrides
		
		#region Properties

		public string Text { get; set;}

		/// <summary>
		/// The thread id is computed on each read from the thread reading it, not stored at
		/// construction, so it names the writing thread.
		/// </summary>
		public string ThreadID { 
			get { return Thread.CurrentThread.ManagedThreadId.ToString(); } 
		}
		public EventLogEntryType Type{ get; set;}
		public int EventID{ get; set;}
		public DateTime Time{ get; set;}
		public object AdditionalInfo { get; set; }
		#endregion Properties
	}
}
