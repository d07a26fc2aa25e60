/*
 * Plays the example session from README.md through the host program and checks its printed output.
 * The indented block that starts at the first "    click" line is fed to Program.Main as
 * Console.In, and Console.Out is captured; both are restored in finally, even if Main throws.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

public class HostTests
{
    [Fact]
    public void ReadmeSessionPlaysThroughToTheMedal()
    {
        string directory = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(directory, "README.md"))) directory = Path.GetDirectoryName(directory);
        string[] readme = File.ReadAllLines(Path.Combine(directory, "README.md"));
        string session = string.Join("\n", readme.SkipWhile(line => !line.StartsWith("    click")).TakeWhile(line => line.StartsWith("    ")));
        Game.Load("MainMenu", tutorial: true);
        TextReader input = Console.In;
        TextWriter output = Console.Out;
        StringWriter printed = new StringWriter();
        Console.SetIn(new StringReader(session));
        Console.SetOut(printed);
        try
        {
            Program.Main(new string[0]);
        }
        finally
        {
            Console.SetIn(input);
            Console.SetOut(output);
        }

        Assert.Contains("Canvas/Tutorial/Bg/CenterTuto/Title: VOUS JOUEZ POUR", printed.ToString());
        Assert.Matches(@"Canvas/Success/Description: 00:0\d\.\d\d", printed.ToString());
        Assert.Contains("Canvas/Success/Medal: Wow !", printed.ToString());
    }
}
