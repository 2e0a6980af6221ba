// Stand-in for the LCD display tool, which can't be had here: it does the tool's part and no more.
// It creates TalteTix.LCDSmartie as the tool does, then reads calls from standard input, one a line
// as "N,param1,param2", calls functionN(param1, param2) by name and prints what it returns.
using System;
using Microsoft.VisualBasic;

namespace Host {
	public static class Program {
		public static void Main() {
			TalteTix.LCDSmartie plugin = new TalteTix.LCDSmartie();
			string line;
			while ((line = Console.ReadLine()) != null) {
				string[] call = line.Split(new char[] { ',' }, 3);
				Array.Resize(ref call, 3);
				try {
					Console.WriteLine(Interaction.CallByName(plugin, "function" + call[0].Trim(), CallType.Method, call[1] + "", call[2] + ""));
				} catch (Exception ex) {
					Console.WriteLine("error: " + ex.GetBaseException().Message);
				}
			}
		}
	}
}
