/*
 * The program's own log: each call appends a line with the time to PSTVController.log in a
 * sub-folder of log/ under the program's folder, one sub-folder a day, made when it is missing.
 * The form's constructor deletes the sub-folders that nobody has accessed for three months.
 */
using System;
using System.IO;

namespace TVController
{
	static class EventLog
	{
		const string			LOG_FILE			=	"PSTVController.log";

		static readonly object	writeLock			=	new object ();

		public static void Write (string message) {
			try {
				var folder	= Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "log", DateTime.Now.ToString ("yyyyMMdd"));
				lock (writeLock) {
					Directory.CreateDirectory (folder);
					File.AppendAllText (Path.Combine (folder, LOG_FILE), DateTime.Now.ToString ("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
				}
			} catch (Exception ex) {
				Console.WriteLine (ex.Message);
			}
		}
	}
}
