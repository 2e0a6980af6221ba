/*
 * Polls a server over TCP and keeps the latest now-playing and recording state in public fields.
 * On each tick of a one-shot timer, ReadResult sends the single character 'a', reads reply lines
 * up to a blank line, and passes the text to ParseResult. Parsing runs under a lock on the
 * monitor, the same lock LCDSmartie takes before reading. A failed poll is dropped and the timer
 * is restarted.
 */
using System;
using System.Collections;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Runtime.CompilerServices;
using System.Net.Sockets;
using System.Timers;
using System.IO;
using System.Text;

namespace TalteTix {
	public class SageMonitor {

		[AccessedThroughProperty("timer")]
		private System.Timers.Timer _timer;
		
		private TcpClient clientValue;

		private string address, port;

		public NowPlayingInformation NowPlaying;
		public ArrayList NowRecording;
		public string RawResult;

        /// <summary>
        /// Setting the timer detaches timer_Elapsed from the old instance and attaches it to the
        /// new one, so only the current timer drives polling.
        /// </summary>
        private System.Timers.Timer timer {
			get {
				return _timer;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				ElapsedEventHandler timer_ElapsedEventHandler = new ElapsedEventHandler(timer_Elapsed);
				if (_timer != null) {
					_timer.Elapsed -= timer_ElapsedEventHandler;
				}
				_timer = value;
				if (_timer != null) {
					_timer.Elapsed += timer_ElapsedEventHandler;
				}
			}
		}
		
		/// <summary>
		/// Connects on first use and then reuses the same connection for later polls.
		/// </summary>
		private TcpClient client {
			get {
				if (clientValue == null) {
					clientValue = new TcpClient();
					clientValue.Connect(address, Conversions.ToInteger(port));
				}
				return clientValue;
			}
		}

		public SageMonitor(string address, int port, double refreshInterval) {
			NowPlaying = new NowPlayingInformation();
			NowRecording = new ArrayList();
			timer = new System.Timers.Timer(refreshInterval);
			this.address = address;
			this.port = Conversions.ToString(port);
			// With AutoReset off, the timer fires once per Start; timer_Elapsed restarts it after
			// each poll, so polls do not overlap and each gap counts from the end of the previous
			// poll.
			timer.AutoReset = false;
			timer.Start();
		}

		private void ReadResult() {
			string line;
			StreamReader reader;
			StringBuilder builder;
			Stream clientStream;
			try {
				clientStream = client.GetStream();
			} catch (Exception ex) {
				ProjectData.SetProjectError(ex);
				// If getting the stream fails, one reconnect is tried; a second failure escapes to
				// timer_Elapsed. The failed client is closed first so its socket is not leaked.
				clientValue.Close();
				clientValue = new TcpClient();
				clientValue.Connect(address, Conversions.ToInteger(port));
				clientStream = client.GetStream();
				ProjectData.ClearProjectError();
			}

			StreamWriter writer = new StreamWriter(clientStream);
			writer.Write('a');
			writer.Flush();
			
			builder = new StringBuilder();

			reader = new StreamReader (client.GetStream());
			// CRLF is appended to every line so that GetValue can find the end of each value,
			// including the last one; the loop stops at a blank line, or at a null line when the
			// stream ends.
			do {
				line = reader.ReadLine();
				builder.Append(line + "\r\n");
			} while (!string.IsNullOrEmpty(line));

			ParseResult(builder.ToString());
		}

		/// <summary>
		/// Values are milliseconds since 1970-01-01, so "90000" gives 00:01:30 on that day; an
		/// empty value maps to DateTime.MinValue, which callers treat as no time.
		/// </summary>
		private DateTime GetDate(string milliseconds) {
			if(milliseconds == "") {
				return DateTime.MinValue;
			}
			DateTime date = new DateTime(1970, 1, 1);
			return date.AddMilliseconds(Conversions.ToLong(milliseconds));
		}

		private void ParseResult(string result) {
			lock (this) {
				RawResult = result;
				ParseNowPlaying(result);
				ParseRecordings(result);
			}
		}

		private void ParseNowPlaying(string result) {
			NowPlaying.Type = GetValue("now_playing_type", result);
			NowPlaying.Show = GetValue("now_playing_show", result);
			NowPlaying.Episode = GetValue("now_playing_episode", result);
			NowPlaying.Artist = GetValue("now_playing_artist", result);
			NowPlaying.Channel = GetValue("now_playing_channel", result);
			NowPlaying.StartTime = GetDate(GetValue("now_playing_starttime", result));
			NowPlaying.EndTime = GetDate(GetValue("now_playing_endtime", result));
			// A start of 60000 and a currpos of 90000 give a position of 30 seconds.
			NowPlaying.CurrentPosition = GetDate(GetValue("now_playing_currpos", result)).Subtract(NowPlaying.StartTime);
			NowPlaying.State = GetValue("now_playing_state", result);
		}

		private void ParseRecordings(string result) {
			// Slots are created only while the list is empty, sized from num_recording_devs; later
			// polls update the same objects in place.
			if(NowRecording.Count == 0) {
				for(int i = 1; i <= Conversions.ToInteger(GetValue("num_recording_devs", result)); i++) {
					NowRecording.Add(new RecordingInformation());
				}
			}

			for(int i = 0; i <= NowRecording.Count-1; i++) {
				RecordingInformation info = (RecordingInformation) NowRecording[i];
				// List index 0 reads the recording_1 keys, matching the 1-based tuner numbers in
				// LCDSmartie.
				info.DeviceName = GetValue(String.Format("recording_{0}_dev", i + 1), result);
				info.Show = GetValue(String.Format("recording_{0}_show", i + 1), result);
				info.Episode = GetValue(String.Format("recording_{0}_episode", i + 1), result);
				info.Channel = GetValue(String.Format("recording_{0}_chan", i + 1), result);
				info.StartTime = GetDate(GetValue(String.Format("recording_{0}_starttime", i + 1), result));
				info.EndTime = GetDate(GetValue(String.Format("recording_{0}_endtime", i + 1), result));
			}
		}

		/// <summary>
		/// Returns the text between the first "key: " and the next CRLF, so "recording_1_show:
		/// News\r\n" gives "News"; a key that is not found gives an empty string.
		/// </summary>
		private string GetValue(string key, string result) {
			string lookFor = String.Format("{0}: ", key);
			int startIndex = result.IndexOf(lookFor);
			if(startIndex == -1) {
				return "";
			}
			startIndex = startIndex + lookFor.Length;
			int valueLength = result.IndexOf("\r\n", startIndex) - startIndex;
			return result.Substring(startIndex, valueLength);
		}

		private void timer_Elapsed(object sender, ElapsedEventArgs e) {
			timer.Stop();
			try {
				ReadResult();
			} catch (Exception ex) {
				ProjectData.SetProjectError(ex);

				//ignore it, result lost :( , will be picked up next time
				ProjectData.ClearProjectError();
			} finally {
				timer.Start();
			}
		}
	}
}
