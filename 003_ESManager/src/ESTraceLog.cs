using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Reflection;

namespace ESManager
{
	/// <summary>
	/// This is the delegate for the user filter to the trace system.
	/// </summary>
	/// <returns>Return True to document the item, False if you want to throw out the item </returns>
	public delegate	bool		UserFilterLevelDelegate(ESTraceItem item);

	/// <summary>
	/// Provide trace capabilities to your application.
	/// </summary>
	public static class ESTraceLog
	{
		#region Statics
		/// <summary>
		/// Shared configuration; replacing it through the setter changes every later AddItem call.
		/// </summary>
		static private TraceConfiguration	_Config = new TraceConfiguration();
		#endregion Statics

		#region Properties
		/// <summary>
		/// Access to the configuration object.
		/// </summary>
		static public TraceConfiguration Configuration
		{
			get {
				return _Config;
			}
			set{ _Config = value;}
		}
		/// <summary>
		/// Provides the ability to have dynamic filtering of the trace items.
		/// Specifically when user trace level is enabled.
		/// </summary>
		static public UserFilterLevelDelegate	UserFilterLevel { get; set; }
		#endregion Properties

		private static object _lock = new object();
		/// <summary>
		/// In-memory store; items are added and trimmed under _lock, but direct access through this
		/// public field bypasses the lock.
		/// </summary>
		public static	List	<ESTraceItem>	ErrorList	= new List<ESTraceItem>() ;
		/// <summary>
		/// -1 means unlimited. The list is trimmed to limit + 1 entries, and the file rolls over
		/// above limit * 10 bytes.
		/// </summary>
		static private	int					m_nLimitSize = -1; // -1 is unlimited. 0 is none. 5000 limits to 5000 entries.
		/// <summary>
		/// Default event ID for items that pass the filter; it starts at 1 and goes up once per
		/// accepted item.
		/// </summary>
		static private	int					m_nCallCount = 1;

		#region Configuration and Handling
		static public int ItemCount()
		{
			return ErrorList.Count();
		}

		static public int LimitSize()
		{
			return m_nLimitSize;
		}

		static public void LimitSize( int nLimit)
		{
			lock (_lock)
			{
				m_nLimitSize = nLimit;
				_HandleLimit();
			}
		}
		#endregion Configuration and Handling


		#region Unhandled Exception Handler

		/// <summary>
		/// Calls to this method are compiled away unless TRACE is defined.
		/// </summary>
		[Conditional("TRACE")]
		static public void InitializeUnhandledExceptionHandler()
		{
			AppDomain.CurrentDomain.UnhandledException += DbgExceptionHandler;
		}

		/// <summary>
		/// Logs the exception, then kills the process, so no other unhandled-exception handler runs
		/// after it.
		/// </summary>
		public static void DbgExceptionHandler(object sender, UnhandledExceptionEventArgs args)
		{
			// Throws InvalidCastException if the thrown object is not an Exception.
			AddItem((Exception)args.ExceptionObject
				, "A fatal problem has occurred.\n", EventLogEntryType.Error, null);
			Process currentProc = Process.GetCurrentProcess();
			currentProc.Kill();
		}
		#endregion Unhandled Exception Handler

		private static void _HandleLimit()
		{
			// When no limit is set, neither list trimming nor file rollover happens.
			if ( LimitSize() > -1 )
			{
				try
				{
					if ( ErrorList.Count() > (LimitSize() + 1) )
					{
						// Example: with limit 5000 and 5003 items, the oldest 2 are removed,
						// leaving 5001; the item about to be added then makes 5002.
						ErrorList.RemoveRange(0, ErrorList.Count() - (LimitSize() + 1));
					}
					// Check for the call to archive the trace log if that target is being used.
					if ( Configuration.IsTraceFile() )
					{
						string logFilePath = GetLogFilePath();
						if ( File.Exists(logFilePath))
						{
							FileInfo  info = new FileInfo(logFilePath);
							if ( info != null )
							{
								// Example: a limit of 5000 rolls the file once it passes 50000
								// bytes; a limit of 0 rolls it on every call.
								if ( info.Length > (LimitSize() * 10) )
								{
									string sNewName = Path.GetFileNameWithoutExtension(Configuration.LogFileName);
									if ( sNewName == null) sNewName = "ESTrace";
									sNewName += ".old" + Path.GetExtension(Configuration.LogFileName);
									
									string oldPath = Path.Combine(Configuration.LogDirectory, sNewName);
									if ( File.Exists(oldPath) )
									{
										File.Delete(oldPath);
									}
									// Keeps only one .old copy; an existing one is deleted first.
									File.Move(logFilePath, oldPath);
								}
							}
						}
					}
				}
				catch( Exception)
				{
				}
			}
		}

		public static void AddItem( string sText, EventLogEntryType type = EventLogEntryType.Error, object additionalInfo = null, int nEventID = 0)
		{
			// The read of m_nCallCount happens outside the lock.
			AddItem( new ESTraceItem(sText, type, additionalInfo, (nEventID == 0 ? m_nCallCount : nEventID)));
		}

		public static void AddItem( Exception e, string sText = null, EventLogEntryType type = EventLogEntryType.Error, object additionalInfo = null, int nEventID = 0)
		{
			AddItem( new ESTraceItem(e, sText, type, additionalInfo, nEventID == 0 ? m_nCallCount : nEventID));
		}

		/// <summary>
		/// Clear all accumulated trace in the trace log. 
		///  * does not clear any backup log files. 
		/// </summary>
		static public void ClearLog()
		{
			lock (_lock)
			{
				try
				{
					string logFilePath = GetLogFilePath();
					if ( File.Exists(logFilePath))
						File.Delete(logFilePath);
					ErrorList.Clear();
				}
				catch( Exception)
				{
				}
			}
		}

		/// <summary>
		/// Items are always written when a user filter is set and returns true; otherwise the
		/// Configuration.Level rules are applied.
		/// </summary>
		static public bool FilterItem(ESTraceItem traceItem )
		{
			if ( UserFilterLevel == null || !UserFilterLevel( traceItem ) )
			{
				{
					// See if we want to write this item.
					if ( Configuration.Level == TraceConfiguration.TraceLevel.None)
						return false;
					// This logic is basically saying if all is set, then bail on none used.
					// Basically saying if not all is set and Error is not set.
					if (
						((Configuration.Level & TraceConfiguration.TraceLevel.All) != TraceConfiguration.TraceLevel.All) && 
						(traceItem.Type != EventLogEntryType.Error)
						)
					{
						// Cool, if we have a strict case of eror as the only one, the we are done.
						if ( Configuration.Level == TraceConfiguration.TraceLevel.Error)
						{
							return false;
						}
						// Cool, we return false when there is no match for the current level mask.
						if( (traceItem.Type == EventLogEntryType.Information) &&
							( (uint)TraceConfiguration.TraceLevel.Information !=
							  ( (uint)Configuration.Level & (uint)TraceConfiguration.TraceLevel.Information )))
						{
							return false;
						}
						else if( (traceItem.Type == EventLogEntryType.Warning) &&
							( (uint)TraceConfiguration.TraceLevel.Warning !=
							  ( (uint)Configuration.Level & (uint)TraceConfiguration.TraceLevel.Warning )))
						{
							return false;
						}
						else if( (traceItem.Type == EventLogEntryType.FailureAudit) ||
								(traceItem.Type == EventLogEntryType.SuccessAudit) )
						{
							if( (uint)TraceConfiguration.TraceLevel.Connections !=
								( (uint)Configuration.Level & (uint)TraceConfiguration.TraceLevel.Connections ))
							{
								return false;
							}
						}
					}
				}
			}
			return true;
		}

		static public void AddItem( ESTraceItem traceItem )
		{
			lock (_lock)
			{
				if ( !FilterItem( traceItem ))
					return;
				else
					m_nCallCount++; // Only count those we actually do something with.
				// Order matters here. We want the memory list to include the item being written first.
				if ( Configuration.IsTraceMessageBox() )
					traceItem.WriteToMessageBox( Configuration.Verbose, MessageBoxButtons.OK );
				if ( Configuration.IsTraceMemory() )
				{
					// Trims before adding, so the list can exceed the limit by one.
					_HandleLimit();
					ErrorList.Add( traceItem );
				}
				if ( Configuration.IsTraceFile() )
				{
					// _CreateLogFile may return null, in which case WriteToFile does nothing and
					// returns false.
					FileStream fs = _CreateLogFile();
					traceItem.WriteToFile( fs, Configuration.Verbose);
				}
				if ( Configuration.IsTraceConsole() )
					traceItem.WriteToConsole( Configuration.Verbose );
				if ( Configuration.IsTraceEventViewer() )
					traceItem.WriteToEventLog(Configuration.LogEventApp, Configuration.LogEventName, Configuration.Verbose);
				if ( Configuration.IsTraceEmail() )
					traceItem.WriteToEmail( Configuration.Email, Configuration.Verbose );
			}
		}

		static public bool RemoveItem(ESTraceItem errItem)
		{
			lock (_lock)
			{
				return ErrorList.Remove(errItem);
			}
		}
		static public void RemoveFirstItem()
		{
			lock (_lock)
			{
				if (ErrorList.Count > 0)
					ErrorList.RemoveAt(0);
			}
		}

		static public void RemoveLastItem()
		{
			lock (_lock)
			{
				if (ErrorList.Count > 0)
					ErrorList.RemoveAt(ErrorList.Count - 1);
			}
		}

		#region Capture Current
		static public List<string> ToTextList()
		{
			return ErrorList.Select(x => x.Text).ToList();
		}

		static public List<EventLogEntryType> ToTypeList()
		{
			return ErrorList.Select(x => x.Type).ToList();
		}
		#endregion Capture Current

		#region Trace Log output
		// Having the individual item handle the output itself
		// The trace log only has to deal with the overall capture
		// and filling the call using the config file.
		static public void WriteToConsole()
		{
			lock (_lock)
			{
				foreach (ESTraceItem item in ErrorList)
				{
					item.WriteToConsole(Configuration.Verbose);
					Console.WriteLine();
				}
			}
		}

		/// <summary>
		/// For Local access to the file being used. 
		/// </summary>
		static public string GetLogFilePath()
		{
			try{
				if ( string.IsNullOrEmpty(Configuration.LogFileName))
				{
					Configuration.LogFileName = "ESTrace.log";
				}
				else
				{
					if(	string.IsNullOrEmpty(Path.GetExtension(Configuration.LogFileName))	)
					{
						Configuration.LogFileName += ".log";
					}
				}
					
				if ( string.IsNullOrEmpty(Configuration.LogDirectory))
				{
					Configuration.LogDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";
				}
				else
				{
					if( Configuration.LogDirectory[Configuration.LogDirectory.Length-1] != '\\' )
						Configuration.LogDirectory += "\\";
				}
				if ( !Directory.Exists( Path.GetDirectoryName(Configuration.LogDirectory)) )
				{
					Directory.CreateDirectory(Path.GetDirectoryName(Configuration.LogDirectory));
				}
				return Path.Combine( Configuration.LogDirectory, Configuration.LogFileName);
			}
			catch( Exception )
			{
			}
			return null;
		}

		/// <summary>
		/// A given path overwrites the configured directory and file name. A new file starts with
		/// an empty TraceEntries element so WriteToFile can seek back over its closing tag.
		/// </summary>
		static private FileStream _CreateLogFile( string sPath = null)
		{
			FileStream fs = null;
			try
			{
				if ( sPath != null )
				{
					Configuration.LogDirectory = Path.GetDirectoryName(sPath);
					Configuration.LogFileName = Path.GetFileName(sPath);
				}
				
				sPath = GetLogFilePath();
				// Rollover runs first, so the file may be moved away and then created again as
				// new.
				_HandleLimit();
				bool bNewFile = !File.Exists(sPath);
				fs = new FileStream(sPath, System.IO.FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
				if ( fs.CanWrite )
				{
					if ( bNewFile ) // KNOW THIS FOR SURE.
					{
						string sNew = "<TraceEntries User=\"" + System.Environment.UserName + "\">" + Environment.NewLine;
						sNew += "</TraceEntries>";
						byte[] byArr = System.Text.Encoding.Default.GetBytes ( sNew );
						fs.Write( byArr, 0, byArr.Length);
					}
					return fs;
				}
				// Should never get here.
				fs.Flush();
				fs.Dispose();
				fs.Close();
			}
			catch( Exception)
			{
				if ( fs != null )
				{
					fs.Flush();
					fs.Dispose();
					fs.Close();
				}
			}
			return null;
		}

		static public void WriteToFile( string sPath = null)
		{
			lock (_lock)
			{
				FileStream fs = null;
				try
				{
					fs = _CreateLogFile( sPath);
					// Throws on a null stream, which is caught here. Each item's WriteToFile
					// closes the stream, so a new one is opened for every later item.
					if ( fs.CanWrite )
					{
						foreach (ESTraceItem item in ErrorList)
						{
							item.WriteToFile( fs ?? _CreateLogFile(), Configuration.Verbose);
							fs = null;
						}
						if ( fs != null )
							fs.Close();
					}
					else
					{
						fs.Flush();
						fs.Dispose();
						fs.Close();
					}
				}
				catch( Exception)
				{
					if ( fs != null )
					{
						fs.Flush();
						fs.Dispose();
						fs.Close();
					}
				}
			}
		}
		#endregion Trace Log output
	}
}
