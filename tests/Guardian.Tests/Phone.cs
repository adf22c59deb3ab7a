using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Guardian.Droid;
using Guardian.PCL.Business;
using Guardian.PCL.Helpers;
using Guardian.PCL.Models;
using Guardian.Shared;
using Xamarin.Forms;

namespace Guardian.Tests;

// The phone as stubs/Phone starts it, driven through the console screen's commands
static class Phone
{
    // A fresh phone (empty storage), with the granted permissions and, if given, the parent already logged in after the first run
    public static string Start(string permissions = "all", ParentModel loggedIn = null)
    {
        ConsoleScreen.Reset();
        var data = Environment.GetEnvironmentVariable("GUARDIAN_DATA");
        if (Directory.Exists(data))
            foreach (var file in Directory.GetFiles(data))
                File.Delete(file);
        if (loggedIn != null)
        {
            SessionManager.Set(SessionKey.GoneToParentApp, true);
            SessionManager.UpdateParentInSession(loggedIn);
        }

        Environment.SetEnvironmentVariable("GUARDIAN_PERMISSIONS", permissions);
        return Restart();
    }

    // The app started again on the same phone (its storage kept)
    public static string Restart()
    {
        ConsoleScreen.Reset();
        ConsoleScreen.Current.Invoke(() => new Instrumentation().CallActivityOnCreate(new MainActivity(), null));
        return Do("show");
    }

    // A parent signed up in the API as the app signs one up (name encrypted, password "segredo1" hashed), with the plan if given
    public static async Task<ParentModel> SignUp(string name, ParentPlanModel plan = null)
    {
        var parent = new ParentModel { Name = name.EncryptString(), Email = $"p{Guid.NewGuid():N}@example.com", Password = CryptData.Crypt("segredo1"), Platform = "Android", Plan = plan };
        parent._id = await ParentBusiness.Save(parent);
        return parent;
    }

    // Runs the commands one after the other; the screen printed after the last
    public static string Do(params string[] commands) => commands.Select(ConsoleScreen.Current.Execute).ToArray().Last();
}
