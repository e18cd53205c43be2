// Android's part: starts the app, then passes a user's commands to it, one a line, and prints the screen after each.
using System;
using AndroidHost;

var finger = new Finger();
Console.WriteLine(finger.Start());
string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim() is "quit" or "exit")
        break;
    if (line.Trim().Length > 0)
        Console.WriteLine(finger.Execute(line));
}
