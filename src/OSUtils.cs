/*
 * Queries Android's PackageManager through Unity's Java bridge, reaching it via the current
 * UnityPlayer activity. One helper returns an installed package's versionCode; the other scans the
 * installed package list for a matching name. In the editor both return at once, 0 or false,
 * without touching Java.
 */
using System;
using UnityEngine;

public static class OSUtils {
	public static int AndroidGetPackageVersionCode(string package) {
		if (Application.isEditor) {
			return 0;
		}
		AndroidJavaClass u = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject a = u.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject pm = a.Call<AndroidJavaObject>("getPackageManager");
		// Flags of zero request the basic package info only.
		// A package that isn't installed makes getPackageInfo throw NameNotFoundException.
		AndroidJavaObject p = null;
		try {
			p = pm.Call<AndroidJavaObject>("getPackageInfo", package, 0x0);
		}
		catch (AndroidJavaException) {
		}
		// p stays null when the call threw, so a missing package logs a warning and returns 0, the
		// same value as the editor.
		if (p != null) {
			return p.Get<int>("versionCode");
		}
		else {
			Debug.LogWarning("[w] getPackageInfo() returned null for package " + package);
			return 0;
		}
	}

	public static bool AndroidCheckPackageAppIsPresent(string package) {
		if (Application.isEditor) {
			return false;
		}
		AndroidJavaClass u = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject a = u.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject pm = a.Call<AndroidJavaObject>("getPackageManager");
		// A flags value of zero requests only basic info for each installed package.
		AndroidJavaObject list = pm.Call<AndroidJavaObject>("getInstalledPackages", 0x0);
		int count = list.Call<int>("size");
		for (int i = 0; i < count; i++) {
			AndroidJavaObject app = list.Call<AndroidJavaObject>("get", i);
			string name = app.Get<string>("packageName");
			// Each element is disposed right after its name is read, which releases its Java
			// reference inside the loop.
			app.Dispose();
			// The scan stops at the first package whose name compares equal.
			if (name.CompareTo(package) == 0) {
				return true;
			}
		}
		return false;
	}
}
