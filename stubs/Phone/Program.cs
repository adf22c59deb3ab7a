// The phone: does Android's part (creates the app's launcher activity and calls its OnCreate),
// then hands the console screen (the Xamarin.Forms stand-in's renderer) to the person at the keyboard.
using System;
using Xamarin.Forms;

var screen = ConsoleScreen.Current;
screen.Invoke(() => new Android.App.Instrumentation().CallActivityOnCreate(new Guardian.Droid.MainActivity(), null));
screen.Run(Console.In, Console.Out);
