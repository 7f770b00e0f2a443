// The example's start: builds the scene from a folder of level images and runs it on the steps read from standard input.
using System;
using System.Text;

public static class Program
{
    public static void Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        SceneBuilder.Build(SceneBuilder.LoadMaps(args.Length > 0 ? args[0] : "maps"));
        new Host(Console.Out).Run(Console.In);
    }
}
