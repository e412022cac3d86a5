/*
 * Top-level statements print a two-fold greeting from Greeter, then the squares 1, 4 and 9.
 */
using System;

var greeter = new Greeter("FastScript");
Console.WriteLine(greeter.Greet(2));
foreach (var n in new int[] { 1, 2, 3 })
    Console.WriteLine(n * n);

class Greeter
{
    private readonly string _name;

    public Greeter(string name)
    {
        _name = name;
    }

    public string Greet(int times)
    {
        var text = "";
        for (int i = 0; i < times; i++)
            text += "Hello, " + _name + "! ";
        // Trim drops the space after the last greeting.
        return text.Trim();
    }
}
