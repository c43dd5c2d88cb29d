// Stand-in for DebugConsole, the third-party on-screen log console: each line goes to standard output.
public static class DebugConsole {
	public static void Log(string message) {
		Console.WriteLine(message);
	}
}
