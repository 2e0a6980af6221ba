using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace TalteTix {

	/// <summary>
	/// Functions exposed to the LCD tool as $TalteTix(p1,p2); every public call except function9
	/// reads monitor data under a lock on the monitor, and empty results come back as a single
	/// space.
	/// </summary>
	public class LCDSmartie {

		private SageMonitor monitor;

		private Hashtable alternateTable;

        private static char[] splitChars = new char[] { '#' };


		public LCDSmartie() {
			alternateTable = new Hashtable();

			string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string filename = "TalteTix.txt";
			// The server address is the trimmed whole contents of TalteTix.txt beside the
			// assembly; the file must exist or construction throws.
			StreamReader stream = File.OpenText(Path.Combine(assemblyPath, filename));
			String address = stream.ReadToEnd().Trim();
			stream.Close();

			// Port 20000, polled every 300 ms.
			monitor = new SageMonitor(address, 20000, 300);
		}

		/// <summary>
		/// Hours only, so a span of a day or more wraps: 25h 3m 4s prints as 01:03:04.
		/// </summary>
		private string FormatTimeSpan(TimeSpan value) {
			return String.Format("{0:00}:{1:00}:{2:00}", value.Hours, value.Minutes, value.Seconds);
		}

		private RecordingInformation GetRecordingInformation(int number) {
			// Tuner numbers are 1-based here; 0 passes this check but then indexes -1 and throws,
			// so callers route 0 to NowPlaying first. A number past the tuner count gets an empty
			// record, which prints as a space.
			if(0 <= number & number <= monitor.NowRecording.Count) {
				return (RecordingInformation) monitor.NowRecording[number-1];
			}else {
				return new RecordingInformation();
            }
		}

		/// <summary>
		/// Maps 0 to what is playing and 1..n to recording tuners.
		/// </summary>
		private IRecording GetRecording(int number) {
			switch(number) {
				case 0:
					return monitor.NowPlaying;
				default:
					return GetRecordingInformation(number);
			}
		}

		///<summary>
		///$TalteTix(p1,p2) 
		///p1 -> Tuner Number: 0 - NowPlaying, 1-8 - Streaming Tuners
		///p2 -> 0 - Returns the Recording Device Name (the Type for NowPlaying)
		///	  -> 1 - Whether recording is happening or not ('1' or '0')
		///</summary>
		public string function1(string param1, string param2) {
			lock (monitor) {
				int number = Conversions.ToInteger(param1);
				int type = Conversions.ToInteger(param2);
				switch (type) {
					case 0:
						switch(number) {
							case 0:
								return FixValue(monitor.NowPlaying.Type);
							default:
								return FixValue(GetRecordingInformation(number).DeviceName);
						}
					case 1:
						switch(number) {
							case 0:
								// Concatenating "" turns a null Show into "", so a missing show
								// reads as not recording.
								return Conversions.ToString(Interaction.IIf(monitor.NowPlaying.Show + "" == "", "0", "1"));
							default:
								return Conversions.ToString(Interaction.IIf(GetRecordingInformation(number).Show + "" == "", "0", "1"));
						}
				}
				return " ";
			}
		}

		///<summary>
		///$TalteTix(p1,p2) 
		///p1 -> Tuner Number: 0 - NowPlaying, 1-8 - Streaming Tuners
		///p2 -> Empty
		///	  -> Show Returns the Show Name
		///</summary>
		public string function2(string param1, string param2) {
			lock (monitor) {
				int number = Conversions.ToInteger(param1);
				return FixValue(GetRecording(number).Show);
			}
		}

		///<summary>
		///$TalteTix(p1,p2) 
		///p1 -> Tuner Number: 0 - NowPlaying, 1-8 - Streaming Tuners
		///p2 -> Empty
		///	  -> Episode Returns the Episode Name
		///</summary>
		public string function3(string param1, string param2) {
			lock (monitor) {
				int number = Conversions.ToInteger(param1);
				return FixValue(GetRecording(number).Episode);
			}
		}

		///<summary>
		///$TalteTix(p1,p2) 
		///p1 -> Empty
		///p2 -> Empty
		///	  -> Returns the Artist of what is playing now
		///</summary>
		public string function4(string param1, string param2) {
			lock (monitor) {
				return FixValue(monitor.NowPlaying.Artist);
			}
		}

		///<summary>
		///$TalteTix(p1,p2) 
		///p1 -> Tuner Number: 0 - NowPlaying, 1-8 - Streaming Tuners
		///p2 -> Empty
		///	  -> Returns the Channel
		///</summary>
		public string function5(string param1, string param2) {
			lock (monitor) {
				int number = Conversions.ToInteger(param1);
				return FixValue(GetRecording(number).Channel);
			}
		}

		///<summary>
		///$TalteTix(p1,p2) 
		///p1 -> [Tuner Number: 0 - NowPlaying, 1-8 - Streaming Tuners],
		///		[Type: s - StartTime, e - Endtime]
		///p2 -> {Optional} Time Format, if empty defaults to 't'
		///</summary>
		public string function6(string param1, string param2) {
			lock (monitor) {
				// p1 must hold a '#', as in "2#s"; without one the [1] index throws.
				int number = Conversions.ToInteger(param1.Split(splitChars)[0]);
				string type = param1.Split(splitChars)[1];
				string format = param2;
				// "t" is the short time pattern of the current culture.
				if (format == null || format.Length == 0)
					format = "t";

				switch(type) {
					case "s":
						return FixValue(GetRecording(number).StartTime, format);
					case "e":
						return FixValue(GetRecording(number).EndTime, format);
				}
				return " ";
			}
		}

		///<summary>
		///$TalteTix(p1,p2) 
		///p1 -> [Tuner Number: 0 - NowPlaying, 1-8 - Streaming Tuners],
		///		[Type: d - Duration, cp - Current Position
		///p2 -> 0 - Format as a String, 1 - Format as an Integer
		///</summary>
		public string function7(string param1, string param2) {
			lock (monitor) {
				int number = Conversions.ToInteger(param1.Split(splitChars)[0]);
				string type = param1.Split(splitChars)[1];
				int format = Conversions.ToInteger(param2);
				// An unknown type leaves a zero span, printed as 00:00:00 or 0.
				TimeSpan value = new TimeSpan();
				switch(type) {
					case "d":
						value = GetRecording(number).Duration;
						break;
					case "cp":
						value = GetRecording(number).CurrentPosition;
						break;
				}

				switch(format) {
					case 0:
						return FixValue(FormatTimeSpan(value));
					case 1:
						// Rounded to whole seconds: 90.6 s gives "91".
						return FixValue(((int) Math.Round(value.TotalSeconds)).ToString());
				}
				return " ";
			}
		}

		///<summary>
		///$TalteTix(p1,p2) 
		///p1 -> Type: a - Alphabetic order, d - Tuner order
		///p2 -> Empty
		///Returns the first recording number/letter that is
		///recording. '-1' if we are not recording, 'z' if 
		///we are not recording in alphabetic order.
		///</summary>
		public string function8(string param1, string param2) {
			lock (monitor) {
				if (param1.ToLower() == "a") {
					char[] recordingLetters = "abcdefghijklmnopqrstuvwxy".ToCharArray();
					// Index 0 checks NowPlaying and 1..Count the tuners, so the scan covers
					// Count+1 entries; with 25 letters, index 24 maps to 'y' and 'z' is left free
					// for the not-recording result.
					for(int i = 0; i <= monitor.NowRecording.Count; i++) {
						// Calls function1 while already holding the monitor lock; C# locks are
						// re-entrant on the same thread, so this does not block.
						if(function1(i.ToString(), "1") == "1") {
							return Conversions.ToString(recordingLetters[i]);
						}
					}
					return "z";
				}else {
					for(int i = 0; i <= monitor.NowRecording.Count; i++) {
						if(function1(i.ToString(), "1") == "1") {
							return i.ToString();
						}
					}
					return "-1";
				}
			}
		}

		///<summary>
		///$TalteTix(p1,p2) 
		///p1 -> Alternating strings, delimited by '#'
		///p2 -> Used to keep track of the otherAlternative for constant alternation
		///Returns the alternating one after the other.
		///</summary>
		public string function9(string param1, string param2) {
			// Takes the first two '#'-separated parts; p2 keys the state, so each distinct p2
			// alternates on its own. The first call for a key returns the first string, the next
			// the second, and so on.
			string otherString = param1.Split(splitChars)[0];
			string returnString = param1.Split(splitChars)[1];
			// A missing key gives null, which converts to "" and so shows the first string.
			if (Conversions.ToString(alternateTable[param2]) == otherString) {
				alternateTable[param2] = returnString;
				return returnString;
			}else {
				alternateTable[param2] = otherString;
				return otherString;
			}
		}

		public string function10(string param1, string param2) {
			return null;
		}

		private string FixValue(string value) {
			if (string.IsNullOrEmpty(value)) {
				return " ";
			}
			return value;
		}

		private string FixValue(DateTime value, string format) {
			// MinValue marks a time the server did not send.
			if(DateTime.Compare(value, DateTime.MinValue) == 0) {
				return FixValue("");
			}

			// Times are built as UTC milliseconds, so they are shifted to local time for display.
			return value.ToLocalTime().ToString(format);
		}
	}
}
