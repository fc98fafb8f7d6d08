// Checks for an update as a program does. Usage: Example <appId> <download url> <local version>
using ObviRio;

class Program
{
    static void Main(string[] args)
    {
        new UpdateHelper(args[0], args[1], args[2]).PerformUpdateCheck();
    }
}
