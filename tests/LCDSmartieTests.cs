using System;
using System.IO;
using System.Threading;
using Xunit;

namespace TalteTix.Tests {
	/// <summary>
	/// Each test writes a state file, serves it with the media server stand-in on port 20000 and
	/// creates LCDSmartie as the display tool does. The tests of one class run one at a time.
	/// </summary>
	public class LCDSmartieTests : IDisposable {
		private const long Start = 1797192000000;
		/// <summary>
		/// Created empty for each test instance; Dispose deletes it.
		/// </summary>
		private string stateFile = Path.GetTempFileName();
		private MediaServer.Server server;

		/// <summary>
		/// Runs once before any test, so every expected time built by Local is formatted in the
		/// same zone the plug-in uses; clearing the cache makes TimeZoneInfo.Local read the new TZ
		/// value.
		/// </summary>
		static LCDSmartieTests() {
			// A zone away from UTC, so that the conversion to local time is seen.
			Environment.SetEnvironmentVariable("TZ", "Asia/Kolkata");
			TimeZoneInfo.ClearCachedData();
		}

		public void Dispose() {
			server.Stop();
			File.Delete(stateFile);
		}

		private void Serve(params string[] lines) {
			File.WriteAllLines(stateFile, lines);
			server = new MediaServer.Server(stateFile, 20000);
			server.Start();
		}

		private static void WaitFor(string expected, Func<string> value) {
			// Tries up to 100 times, 50 ms apart, so for about five seconds; the final Assert then
			// reports the last value seen if it never matched.
			for (int i = 0; i < 100 && value() != expected; i++) {
				Thread.Sleep(50);
			}
			Assert.Equal(expected, value());
		}

		/// <summary>
		/// Serves the lines with "now_playing_type: Video" and waits for the plug-in to show it.
		/// </summary>
		private LCDSmartie Connect(params string[] lines) {
			Serve(lines);
			// Appending after the server starts still works because the file is read on each
			// request; seeing "Video" from function1("0", "0") shows a full poll has landed, so
			// the other lines are in too.
			File.AppendAllText(stateFile, "now_playing_type: Video\n");
			LCDSmartie smartie = new LCDSmartie();
			WaitFor("Video", () => smartie.function1("0", "0"));
			return smartie;
		}

		private static string Local(long milliseconds, string format) {
			return DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).LocalDateTime.ToString(format);
		}

		[Fact]
		public void PollsTheServerNamedInTheSettingsAgainAndAgain() {
			LCDSmartie smartie = Connect("now_playing_show: News");
			Assert.Equal("News", smartie.function2("0", ""));
			File.WriteAllText(stateFile, "now_playing_show: Sports\n");
			WaitFor("Sports", () => smartie.function2("0", ""));
		}

		[Fact]
		public void PicksTheServerUpWhenItComesAfterAnError() {
			File.WriteAllText(stateFile, "");
			LCDSmartie smartie = new LCDSmartie();
			// Lets the plug-in meet a missing server before one appears, so the test covers
			// recovery after a failed connection.
			Thread.Sleep(700);
			Serve("now_playing_show: News");
			WaitFor("News", () => smartie.function2("0", ""));
			server.Stop();
			// Once the server drops the connection, values fall back to a single space.
			WaitFor(" ", () => smartie.function2("0", ""));
			Serve("now_playing_show: Sports");
			WaitFor("Sports", () => smartie.function2("0", ""));
		}

		[Fact]
		public void GivesDeviceNamesAndRecordingFlags() {
			LCDSmartie smartie = Connect("num_recording_devs: 2", "recording_1_dev: Tuner A", "recording_1_show: Movie", "recording_2_dev: Tuner B");
			Assert.Equal("Tuner A", smartie.function1("1", "0"));
			Assert.Equal("Tuner B", smartie.function1("2", "0"));
			// Index 0 gives "0"; a tuner gives "1" only when it has a recording show, as tuner 1
			// does here.
			Assert.Equal("0", smartie.function1("0", "1"));
			Assert.Equal("1", smartie.function1("1", "1"));
			Assert.Equal("0", smartie.function1("2", "1"));
		}

		[Fact]
		public void GivesShowEpisodeChannelAndArtist() {
			LCDSmartie smartie = Connect("now_playing_show: News", "now_playing_episode: Late", "now_playing_artist: Ann", "now_playing_channel: 5",
				"num_recording_devs: 1", "recording_1_show: Movie", "recording_1_episode: Part One", "recording_1_chan: 7");
			Assert.Equal("News|Late|5|Ann", string.Join("|", smartie.function2("0", ""), smartie.function3("0", ""), smartie.function5("0", ""), smartie.function4("", "")));
			Assert.Equal("Movie|Part One|7", string.Join("|", smartie.function2("1", ""), smartie.function3("1", ""), smartie.function5("1", "")));
		}

		[Fact]
		public void GivesASpaceForAMissingValueOrATunerPastTheCount() {
			LCDSmartie smartie = Connect("num_recording_devs: 1", "recording_1_dev: Tuner A", "recording_1_show: Movie");
			Assert.Equal(" ", smartie.function3("1", ""));
			Assert.Equal(" ", smartie.function4("", ""));
			Assert.Equal(" ", smartie.function6("1#s", "HH:mm"));
			// Tuner 2 lies past num_recording_devs of 1, so its name is a space but its flag is
			// still "0".
			Assert.Equal(" ", smartie.function1("2", "0"));
			Assert.Equal("0", smartie.function1("2", "1"));
			Assert.Equal(" ", smartie.function2("2", ""));
		}

		[Fact]
		public void GivesStartAndEndTimesInLocalTime() {
			LCDSmartie smartie = Connect("now_playing_starttime: " + Start, "num_recording_devs: 1", "recording_1_endtime: " + (Start + 5400000));
			Assert.Equal(Local(Start, "HH:mm"), smartie.function6("0#s", "HH:mm"));
			Assert.Equal(Local(Start + 5400000, "t"), smartie.function6("1#e", ""));
		}

		[Fact]
		public void GivesDurationAndPosition() {
			long recordingStart = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 5400000;
			LCDSmartie smartie = Connect("now_playing_starttime: " + Start, "now_playing_endtime: " + (Start + 3600000), "now_playing_currpos: " + (Start + 1530000),
				"num_recording_devs: 2", "recording_1_starttime: " + recordingStart,
				"recording_2_starttime: " + Start, "recording_2_endtime: " + (Start + 90184000));
			Assert.Equal("01:00:00", smartie.function7("0#d", "0"));
			// 1530000 ms past the start is 1530 seconds, which the "0" form shows as 00:25:30.
			Assert.Equal("1530", smartie.function7("0#cp", "1"));
			Assert.Equal("00:25:30", smartie.function7("0#cp", "0"));
			// The recording began 5400000 ms (5400 s) ago; the range allows up to three seconds
			// between writing the file and reading the value.
			Assert.InRange(int.Parse(smartie.function7("1#cp", "1")), 5400, 5403);
			// Hours only: a span of 25h 3m 4s wraps to 01:03:04.
			Assert.Equal("01:03:04", smartie.function7("2#d", "0"));
		}

		[Fact]
		public void GivesTheFirstRecording() {
			LCDSmartie smartie = Connect("num_recording_devs: 2", "recording_2_show: Movie");
			Assert.Equal("c", smartie.function8("a", ""));
			Assert.Equal("2", smartie.function8("d", ""));
			File.WriteAllText(stateFile, "num_recording_devs: 2\n");
			// With no tuner showing a show, "a" gives "z" and "d" gives "-1", against "c" and "2"
			// while tuner 2 records.
			WaitFor("z", () => smartie.function8("a", ""));
			Assert.Equal("-1", smartie.function8("d", ""));
		}

		[Fact]
		public void AlternatesForEachKeyOnItsOwn() {
			LCDSmartie smartie = Connect();
			Assert.Equal("On", smartie.function9("On#Off", "blink"));
			Assert.Equal("Off", smartie.function9("On#Off", "blink"));
			// A new key starts at the first value, while "blink" keeps its own turn.
			Assert.Equal("On", smartie.function9("On#Off", "other"));
			Assert.Equal("On", smartie.function9("On#Off", "blink"));
		}
	}
}
