/*
 * Opens a social profile in its installed Android app through the app's URI scheme, or in the
 * browser when the app is absent. The links are built from static names and a page id, which
 * callers must set first.
 */
using UnityEngine;
using Fenvaria;

public static class SocialNetworksUtils
{
	public static string facebookName;
	public static string facebookPageId = null;
	public static bool facebookUseKatanaFacewebModalUriScheme;

	public static bool isFacebookAppPresent
	{
		get
		{
			return OSUtils.AndroidCheckPackageAppIsPresent("com.facebook.katana");
		}
	}

	public static int facebookAppVersionCode
	{
		get
		{
			return OSUtils.AndroidGetPackageVersionCode("com.facebook.katana");
		}
	}

	public static void OpenFacebook()
	{
		if (isFacebookAppPresent == true)
		{
			if (facebookUseKatanaFacewebModalUriScheme == true)
			{
				int code = facebookAppVersionCode;
				// Version codes at or above 3002850 use the facewebmodal link with the page name.
				// Lower codes, and the path without the flag, use the page scheme with
				// facebookPageId.
				if (code >= 3002850)
				{
					Debug.Log("[i] Opening fb katana with facewebmodal scheme");
					Application.OpenURL("fb://facewebmodal/f?href=https://www.facebook.com/" + facebookName);
				}
				else
				{
					Debug.Log("[i] Opening fb katana with page scheme");
					Application.OpenURL("fb://page/" + facebookPageId);
				}
			}
			else
			{
				Debug.Log("[i] Opening fb katana with page scheme");
				Application.OpenURL("fb://page/" + facebookPageId);
			}
			
		}
		else
		{
			// The browser link uses the name, not the id, so facebookName is needed even when the
			// app would be opened by id.
			Application.OpenURL("http://www.facebook.com/" + facebookName);
		}
	}

	public static string twitterName;

	public static bool isTwitterAppPresent
	{
		get
		{
			return OSUtils.AndroidCheckPackageAppIsPresent("com.twitter.android");
		}
	}

	public static void OpenTwitter()
	{
		if (isTwitterAppPresent == true)
		{
			// The app link and the web link both use twitterName.
			Application.OpenURL("twitter://user?screen_name=" + twitterName);
		}
		else
		{
			Application.OpenURL("http://www.twitter.com/" + twitterName);
		}
	}

	public static string googlePlusName;

	public static bool isGooglePlusAppPresent
	{
		get
		{
			return OSUtils.AndroidCheckPackageAppIsPresent("com.google.android.apps.plus");
		}
	}

	public static void OpenGooglePlus()
	{
		if (isGooglePlusAppPresent == true)
		{
			Application.OpenURL("gplus://google.com/" + googlePlusName);
		}
		else
		{
			Application.OpenURL("http://google.com/" + googlePlusName);
		}
	}
}
