// Activity is both Android.App.Activity and System.Diagnostics.Activity on .NET; MainLayout
// imports both namespaces and means the Android one.
global using Activity = Android.App.Activity;
