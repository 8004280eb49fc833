// Stand-in for the pendant program that the startup program starts from \tps: it writes one line
// with its working folder to standard output and ends.
using System;

static class Program
{
	static void Main()
	{
		Console.WriteLine("Pendant program stand-in started in " + Environment.CurrentDirectory);
	}
}
