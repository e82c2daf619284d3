// The start: `dotnet run --project host -- [--data DIR] [--server URL]`, then one command a line on
// standard input (see Host.cs).
using System;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		string data = "save";
		string server = string.Empty;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--data") data = args[i + 1];
			else if (args[i] == "--server") server = args[i + 1];
		}
		Console.OutputEncoding = System.Text.Encoding.UTF8;
		Host.Start(data, server);
		string line;
		while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
		{
			if (!Host.Execute(line)) Console.WriteLine("unknown command: " + line);
		}
		return 0;
	}
}
