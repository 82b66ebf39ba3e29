/*
 * Runs the studio simulation as a console loop: each input line is echoed with a "> " prefix and
 * handed to one StudioHost.
 */
using System;

namespace Example
{
    public static class Program
    {
        // 標準入力から1行1コマンドを読み、quit か入力の終わりで止まる
        public static void Main()
        {
            StudioHost host = new StudioHost();
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Console.WriteLine("> " + line);
                host.Run(line);
            }
        }
    }
}
