// On Xamarin.Android System.Diagnostics.Activity was not referenced; on .NET it is part of the framework, so files
// with both `using System.Diagnostics;` and `using Android.App;` (BLEWrapper, StateMachine, FrontAbsorberSettingFragment)
// would find `Activity` twice. The app means Android's activity.
global using Activity = Android.App.Activity;
