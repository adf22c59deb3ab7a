// Stand-in for the Android device itself: its settings, the installed app's manifest, the permissions granted, the
// running activities, and the system's screens (permission dialog, layout inflation, `open URI`, the gallery).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Firebase.Iid;
using Xamarin.Forms;
using Permission = Android.Content.PM.Permission;

namespace Android.Runtime
{
    internal static class AndroidDevice
    {
        // The device's settings (environment variables), each read here only:
        // GUARDIAN_PERMISSIONS: the permissions granted when the phone starts the app (Boot): Android names separated by
        //   commas (android.permission.CAMERA,...) or "all" (every one the manifest asks for); default none.
        // GUARDIAN_GOOGLE_ACCOUNT: the phone's Google account, "Name <email>" or "email"; default none (sign-in fails).
        // GUARDIAN_PHONE_NUMBER: the SIM's line number; default empty (as many SIMs answer).
        // GUARDIAN_DATA: the phone's storage folder (the MonkeyCache barrel's too), where Android keeps the permissions
        //   granted and Firebase its token across starts; default guardian-phone under the temp folder.
        static string Setting(string name) => Environment.GetEnvironmentVariable(name) ?? "";
        internal static string GoogleAccount => Setting("GUARDIAN_GOOGLE_ACCOUNT");
        internal static string PhoneNumber => Setting("GUARDIAN_PHONE_NUMBER");

        // the installed app's AndroidManifest.xml, shipped next to its assemblies
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static XElement manifest;
        static XElement Apk => manifest ??= XElement.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
        internal static string PackageName => (string)Apk.Attribute("package");
        internal static string ManifestValue(string name) => (string)Apk.Attribute(A + name);
        static IEnumerable<string> Declared => Apk.Elements("uses-permission").Select(e => (string)e.Attribute(A + "name"));

        internal static readonly List<Activity> Activities = new List<Activity>();
        internal static Assembly App; // the installed app: the assembly of its launcher activity
        static HashSet<string> granted = new HashSet<string>();
        static bool tokenMade;

        static string Kept(string name)
        {
            var folder = Setting("GUARDIAN_DATA").Trim() is var data && data != "" ? data : Path.Combine(Path.GetTempPath(), "guardian-phone");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }

        static string GrantsFile => Kept("android-permissions.txt");
        static string TokenFile => Kept("firebase-token.txt");
        internal static string FirebaseToken => File.Exists(TokenFile) ? File.ReadAllText(TokenFile) : null;

        // the phone starts the app afresh: no activity runs yet; the permissions granted before are kept, and the setting's
        // are granted (only ones the manifest asks for can be, as on Android); Firebase makes the app's token if it has none
        internal static void Boot(Activity launcher, OS.Bundle bundle)
        {
            App = launcher.GetType().Assembly;
            Activities.Clear();
            var setting = Setting("GUARDIAN_PERMISSIONS");
            granted = new HashSet<string>(File.Exists(GrantsFile) ? File.ReadAllLines(GrantsFile) : new string[0]);
            Grant(Declared.Where(p => setting.Trim() == "all" || setting.Split(',').Select(s => s.Trim()).Contains(p)));
            tokenMade = FirebaseToken == null;
            if (tokenMade)
                File.WriteAllText(TokenFile, Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant());
            Create(launcher, bundle);
        }

        static void Grant(IEnumerable<string> permissions)
        {
            granted.UnionWith(permissions);
            File.WriteAllLines(GrantsFile, granted);
        }

        internal static void Create(Activity activity, OS.Bundle bundle)
        {
            activity.Intent ??= new Intent(activity, activity.GetType());
            Activities.Add(activity);
            activity.Create(bundle);
        }

        internal static void Start(Intent intent)
        {
            var running = Activities.FirstOrDefault(a => a.GetType() == intent.Component);
            if (running != null && intent.Component.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == Content.PM.LaunchMode.SingleTask)
            {
                Activities.Remove(running); // brought to the front as it is, the intent handed to its OnNewIntent
                Activities.Add(running);
                running.NewIntent(intent);
                return;
            }
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            Create(activity, null);
        }

        internal static Permission Check(string permission) => granted.Contains(permission) ? Permission.Granted : Permission.Denied;

        static readonly Dictionary<string, string> Asks = new Dictionary<string, string>
        {
            ["android.permission.ACCESS_FINE_LOCATION"] = "acesse a localização deste dispositivo",
            ["android.permission.CAMERA"] = "tire fotos e grave vídeos",
            ["android.permission.READ_EXTERNAL_STORAGE"] = "acesse fotos, mídia e arquivos no seu dispositivo",
            ["android.permission.WRITE_EXTERNAL_STORAGE"] = "acesse fotos, mídia e arquivos no seu dispositivo",
        };

        // the system's dialog: an alert per group of permissions not granted yet, answered with `answer Permitir|Negar`
        internal static async void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            var label = (string)Apk.Element("application")?.Attribute(A + "label");
            var asked = permissions.Where(p => Check(p) == Permission.Denied && Declared.Contains(p));
            foreach (var group in asked.GroupBy(p => Asks.TryGetValue(p, out var text) ? text : "use " + p).ToList())
            {
                var page = Xamarin.Forms.Application.Current?.MainPage;
                if (page != null && await page.DisplayAlert($"Permitir que o {label} {group.Key}?", string.Join(", ", group), "Permitir", "Negar"))
                    Grant(group);
            }
            activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(Check).ToArray());
        }

        // once the Forms app is loaded, Firebase tells the app's instance-id service ([Service]) of a token it has made
        internal static void AppLoaded()
        {
            if (!tokenMade)
                return;
            tokenMade = false;
            foreach (var type in App.GetTypes().Where(t => typeof(FirebaseInstanceIdService).IsAssignableFrom(t) && t.IsDefined(typeof(ServiceAttribute))))
                ((FirebaseInstanceIdService)Activator.CreateInstance(type)).OnTokenRefresh();
        }

        // `open URI`: an intent to VIEW the URI, for the app's activity whose intent filter takes its scheme
        internal static void AddOpenCommand() => ConsoleScreen.AddCommand("open", uri =>
        {
            uri = uri.Trim();
            var target = App.GetTypes().FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>()
                .Any(f => f.DataSchemes?.Contains(uri.Split(':')[0]) == true));
            if (target == null)
                ConsoleScreen.Print("[android] nenhum app abre " + uri);
            else
                Start(new Intent { Action = Intent.ActionView, Data = new Net.Uri(uri), Component = target });
            return Task.CompletedTask;
        });

        // the gallery: the user picks a picture file with `pickimage PATH`; `back` leaves it without one (null)
        internal static async void PickImage(Action<Net.Uri> picked)
        {
            string path;
            while ((path = await ConsoleScreen.Ask("pickimage", "galeria: escolha uma imagem")) != null && !File.Exists(path))
                ConsoleScreen.Print("[galeria] não há arquivo em " + path);
            picked(path == null ? null : new Net.Uri(new Uri(Path.GetFullPath(path)).AbsoluteUri));
        }

        // runs the action after the current UI work, as Android's looper would
        internal static void Post(Action action)
        {
            var context = SynchronizationContext.Current;
            if (context == null)
                action();
            else
                context.Post(_ => action(), null);
        }

        // the layout named by the id's field in the app's Resource.Layout, from Resources/layout; ids through Resource.Id
        internal static Views.View Inflate(int layoutId)
        {
            var resource = App.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            var name = resource.GetNestedType("Layout").GetFields().First(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == layoutId).Name;
            var file = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "layout"))
                .First(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));

            Views.View Build(XElement element)
            {
                var type = typeof(Views.View).Assembly.GetType("Android.Widget." + element.Name.LocalName)
                    ?? (element.HasElements ? typeof(ViewGroup) : typeof(Views.View));
                var view = (Views.View)Activator.CreateInstance(type);
                var id = ((string)element.Attribute(A + "id"))?.Split('/').Last();
                if (id != null)
                    view.Id = (int)resource.GetNestedType("Id").GetField(id).GetValue(null);
                if (view is Widget.TextView text)
                    text.Text = (string)element.Attribute(A + "text");
                (view as ViewGroup)?.Children.AddRange(element.Elements().Select(Build));
                return view;
            }

            return Build(XElement.Load(file));
        }
    }
}
