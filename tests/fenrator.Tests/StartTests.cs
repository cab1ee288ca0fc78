/*
 * Checks app start-up. An empty install opens company selection with no error lines in the log,
 * and a stored company leads to driver login after a restart. An exception thrown on the main
 * thread is written to a crash log file under the data folder and to the log.
 */
namespace fenrator.Tests;

public class StartTests
{
    [Fact]
    public void ColdStartWithNoCompanyOpensCompanySelection()
    {
        using var app = Harness.Start();

        Assert.StartsWith("SelectCompanyPage", app.Screen);
        Assert.Contains("[Button] Continue (disabled)", app.Screen);
        // Error-level entries in the captured log start with E/, and none may appear.
        Assert.DoesNotContain("E/", app.Log);
    }

    [Fact]
    public void StartWithStoredCompanyGoesToDriverLogin()
    {
        using var app = Harness.Start();
        app.Do("type Entry DEMO", "tap Continue", "answer Yes");

        app.Restart();

        Assert.True(app.WaitFor("SelectDriverPage"), app.Screen);
        Assert.Contains("Alice Ng", app.Screen);
    }

    [Fact]
    public void UnhandledExceptionIsWrittenToTheCrashLogAndTheLog()
    {
        using var app = Harness.Start();
        app.Do("pause", "resume");

        // InApp calls the named main-thread method in the app's assembly with an action that
        // throws, so the exception is raised on the UI thread and not in the test.
        app.InApp("Microsoft.Maui.Essentials", "Microsoft.Maui.ApplicationModel.MainThread", "BeginInvokeOnMainThread", (Action)(() => throw new Exception("boom")));
        // wait 0 lets the posted action run.
        app.Do("wait 0");

        // Single fails if the crash log is missing or if there is more than one anywhere under the
        // data folder.
        var crashLog = Directory.GetFiles(app.DataFolder, "fenrator.unhandledexception.log", SearchOption.AllDirectories).Single();
        Assert.Contains("boom", File.ReadAllText(crashLog));
        Assert.Contains("F/fenrator: Time:", app.Log);
    }
}
