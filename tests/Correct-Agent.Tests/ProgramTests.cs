/*
 * Calls the private static Run through reflection, with console input and output redirected. It
 * checks that a malformed id entered after "i" is written to TESTAGENT.txt, that the menu prompt
 * appears twice, and that "e" ends the run within ten seconds.
 */
using System.Reflection;

namespace Correct_Agent.Tests;

public class ProgramTests
{
    [Fact]
    public async Task Menu_logs_a_malformed_id_asks_again_and_ends_on_e()
    {
        var output = new StringWriter();
        Console.SetIn(new StringReader("i\nnot-a-guid\nx\ne\n"));
        Console.SetOut(output);
        File.Delete("TESTAGENT.txt");
        var run = typeof(Program).GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Static)!;

        await Task.Run(() => (Task)run.Invoke(null, null)!).WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal("Unrecognized Guid format.", File.ReadAllText("TESTAGENT.txt"));
        Assert.Equal(2, output.ToString().Split("What do you want?").Length - 1);
    }
}
