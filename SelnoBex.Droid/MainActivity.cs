/*
 * Sets up the Android side of a Xamarin.Forms Bluetooth LE app. A permission class picks the
 * Bluetooth and location permissions to ask for based on the Android version. The launcher
 * activity initializes Essentials, Forms and UserDialogs, then requests those permissions. If they
 * are not granted, it shows an alert but starts anyway. It then passes the BLE adapter, two
 * storage paths and the bundled privacy policy text to the shared app. Permission results are
 * forwarded to Essentials so the awaited request can complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

using Xamarin.Forms.Platform.Android;
using Acr.UserDialogs;

namespace SelnoBex.Droid
{
  /// <summary>
  /// Every entry is flagged as a runtime permission, so each one is requested from the user rather
  /// than only declared.
  /// </summary>
  public class BluetoothPermission : Xamarin.Essentials.Permissions.BasePlatformPermission
  {
    public override (string androidPermission, bool isRuntime)[] RequiredPermissions
    {
      get
      {
        var _permissions = new List<(string, bool)>();

        // Only the generation of Bluetooth permissions that the running Android grants is
        // listed: the older ones below Android 12 (API 31), the newer scan/connect ones from it
        // on; location is included because BLE scanning needs it there.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
        {
          _permissions.Add((Android.Manifest.Permission.BluetoothScan, true));
          _permissions.Add((Android.Manifest.Permission.BluetoothConnect, true));
        }
        else
        {
          _permissions.Add((Android.Manifest.Permission.Bluetooth, true));
          _permissions.Add((Android.Manifest.Permission.BluetoothAdmin, true));
        }
        _permissions.Add((Android.Manifest.Permission.AccessCoarseLocation, true));
        _permissions.Add((Android.Manifest.Permission.AccessFineLocation, true));

        return _permissions.ToArray();
      }
    }
  }

  [Activity(Label = "Belvarix-03 Конфигуратор", Icon = "@mipmap/ic_launcher", RoundIcon = "@mipmap/ic_launcher", Theme = "@style/MainTheme",
    Exported = true, MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
  public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
  {
    /// <summary>
    /// The three Init calls must run before the permission request, the alert and LoadApplication,
    /// which depend on them.
    /// </summary>
    protected async override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
      Xamarin.Essentials.Platform.Init(this, savedInstanceState);
      global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
      Acr.UserDialogs.UserDialogs.Init(this);
      var _status = await Xamarin.Essentials.Permissions.RequestAsync<BluetoothPermission>();
      // Any status other than Granted, including partial denial, only triggers a warning, and
      // loading continues.
      if (_status != Xamarin.Essentials.PermissionStatus.Granted)
      {
        UserDialogs.Instance.Alert("Нет доступа к Bluetooth, разрешите приложению доступ к местоположению и устройствам поблизости", "", "Ок");
      }
      var _ble = Plugin.BLE.CrossBluetoothLE.Current;
      // Passing null yields the root of this app's own external files directory.
      var _executePath = GetExternalFilesDir(null).AbsolutePath;
      var _docsPath = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDownloads);
      string _privacyPolicyText;
      // The using block closes the asset stream once the whole text has been read.
      using (var _reader = new StreamReader(Assets.Open("PrivacyPolicy.txt")))
      {
        _privacyPolicyText = _reader.ReadToEnd();
      }
      LoadApplication(new CymeZo.App(_ble, _executePath, _docsPath, _privacyPolicyText));
    }
    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
    {
      // Forwarding here lets the awaited RequestAsync call complete with the user's choice.
      Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
      base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
    }
  }
}
