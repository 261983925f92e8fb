/*
 * Base splash activity: after normal creation it lets a subclass set its layout, waits half a
 * second, then lets the subclass start the next screen.
 */
using System;
using System.Threading.Tasks;

using Android.OS;
using Android.Util;

using AndroidX.AppCompat.App;

using ObvaVex.Commissioning.Mobile.Droid.Services;
using ObvaVex.Components;
using ObvaVex.Components.Contracts;
using ObvaVex.Components.Services;
using ObvaVex.IoC;

namespace ObvaVex.Commissioning.Mobile.Droid
{
    public class SplashScreenBase : AppCompatActivity
    {
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetCustomContentView();
            
            // The await hands control back to Android, so the splash stays visible during the
            // delay.
            await Task.Delay(500);
            StartCustomActivity();
        }

        protected virtual void SetCustomContentView() { }

        protected virtual void StartCustomActivity () { }
    }
}
