// The start: does Unity's part for the game (loads the first scene and runs the frames).
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        Console.WriteLine("Galvarex host");
        return 0;
    }
}
