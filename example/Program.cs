// Starts the game: `dotnet run --project example [host] [port]` (127.0.0.1 and 50006 by default), then type words.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

public class Program {
    public static void Main (string[] args) {
        string host = args.Length > 0 ? args[0] : "127.0.0.1";
        // A port that is not a whole number makes int.Parse throw here, before the game starts.
        int port = args.Length > 1 ? int.Parse(args[1]) : Constants.DEFAULT_EDS3_PORT;
        Game game = new Game(host, port);

        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        // Console.ReadLine blocks, so it runs on its own thread to keep the frame loop going. End
        // of input (null) queues "quit" so the game is asked to end.
        Thread reader = new Thread(() => {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Enqueue(line.Trim());
            lines.Enqueue("quit");
        });
        // As a background thread the blocked reader does not keep the process alive once Main
        // returns.
        reader.IsBackground = true;
        reader.Start();

        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        bool running = true;
        while (running) {
            Thread.Sleep(20);
            double now = clock.Elapsed.TotalSeconds;
            // Step gets the seconds since the previous frame, about 0.02 with the 20 ms sleep. The
            // loop ends when Step returns false.
            running = game.Step((float)(now - last));
            last = now;
            // Words wait in the queue while the game is busy, at most one is typed per frame, and
            // blank lines are dropped.
            if (!game.Busy() && lines.TryDequeue(out string word) && word != "") game.Type(word);
        }
    }
}
