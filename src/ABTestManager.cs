/*
 * Keeps a downloadable data addendum (a CookBook) current. A throttled coroutine posts the current
 * CookBook tag, version and revision as JSON, then saves the file at the returned URL into the
 * temporary cache under that tag. LoadAddendum later picks between the copy bundled in Resources
 * and the cached copy, seeding the cache from Resources when it is empty. Both paths use the
 * static instance set in Awake, so LoadAddendum needs Awake to have run first. The isUpdating flag
 * lets only one check run at a time.
 */
using System;
using System.Collections;
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;
using System.IO;

public class ABTestManager : UIBehaviour
{
	[SerializeField]
	private bool enableUpdating;
	
	public static ABTestManager instance;
	
	/// <summary>
	/// PlayerPrefs key prefix; the current localization code is appended, so each language keeps
	/// its own last-check time as whole minutes since epochStart.
	/// </summary>
	private const string LAST_UPDATE = "last_ab_update_check_";
	private const string UPDATE_INTERVAL = "ab_update_interval";
	private const string COMMAND = "AB_UPDATE";
	private const string AB_TEMP_PATH = "{0}/ab_{1}.bytes";

	/// <summary>
	/// Reference point for the minute counts that are saved and compared; both sides use it, so
	/// only their difference matters.
	/// </summary>
	private static DateTime epochStart = new DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc);

	[SerializeField]
	private string apiUrl = "http://ab-updates.example/test.php";
	
	#region data types

	[Serializable]
	private class RequestData {
		public string command;
		public string ab_code;
		public string version_data;
		public int revision;
	}

	[Serializable]
	private class ResponseData {
		public int error;
		public string description;
		public string ab_code;
		public string url;
		public string version_data;
		public int revision;
	}
	#endregion
	
	protected override void Awake ()
	{
		base.Awake ();
		instance = this;
	}

	protected override void Start ()
	{
		OnAbTestUpdate();
	}
	
	void OnApplicationPause(bool pauseStatus) {
	}

	private string ABFilePath(string code)
	{
		var filePath = string.Format(AB_TEMP_PATH, UnityEngine.Application.temporaryCachePath, code);
		Log.log (this, "path to ab test: {0}", filePath);
		return filePath;
	}
	
	/// <summary>
	/// Copies the bundled asset into the cache only when no cached file exists, so a downloaded
	/// file is never overwritten here; with no asset, nothing is written.
	/// </summary>
	void EnsureABFile(string code) {
		var abPath = ABFilePath(code);
		if (!File.Exists(abPath)) {
			Log.log(this, "ab test doesnt exists");
			var abAsset = (TextAsset)Resources.Load(string.Format("addendum/{0}", code));
			if (abAsset != null) {
				var bytes = abAsset.bytes;
				File.WriteAllBytes(abPath, bytes);
				Log.log(this, "ab test file copied to {0}", abPath);
			}
		} else {
			Log.log(this, "ab test exists");
		}
	}

	/// <summary>
	/// Returns the bundled or cached book, or null when neither exists. The bundled one wins only
	/// when both share a Tag and it has a higher Version, or the same Version and a higher
	/// Revision. Otherwise, including when the tags differ, the cached one is returned. Example:
	/// cached 3/5 and bundled 3/7 with equal tags return the bundled book.
	/// </summary>
	public static CookBook LoadAddendum (string code) {
		CookBook resourceBook = null;
		CookBook cachedBook = null;
		
		//1 get add-on from project resouce
		var tAsset = (TextAsset)Resources.Load(string.Format("addendum/{0}", code));
		if (tAsset != null) {
			var bytes = tAsset.bytes;
			resourceBook = Collection.SaveLoad.FromByteArray<CookBook>(bytes);
			Log.log(instance, "Included addendum - version:{0} , revision:{1}, tag:{2}", resourceBook.Version, resourceBook.Revision, resourceBook.Tag);
		}
		
		//2 get cached add-in from documents
		instance.EnsureABFile(code);
		var cachedPath = instance.ABFilePath(code);
		if (File.Exists(cachedPath)) {
			cachedBook = Collection.SaveLoad.FromByteArray<CookBook>(File.ReadAllBytes(cachedPath));
			Log.log(instance, "Cached addendum - version:{0} , revision:{1}, tag:{2}", cachedBook.Version, cachedBook.Revision, cachedBook.Tag);
		}
		
		Resources.UnloadUnusedAssets();
		
		//3 compare and return it
		var resultBook = cachedBook;
		
		if (resourceBook != null && cachedBook != null) {
			if (cachedBook.Tag == (resourceBook.Tag)) {
				if (cachedBook.Version < resourceBook.Version) {
					resultBook = resourceBook;
				} else if (cachedBook.Version == resourceBook.Version && cachedBook.Revision < resourceBook.Revision) {
					resultBook = resourceBook;
				}
			}
		}
		
		return resultBook;
	}

	public void CheckForUpdate()
	{
		OnAbTestUpdate();
	}
	
	/// <summary>
	/// The period is read as hours with a default of 24, which is 1440 minutes. For example, last =
	/// 1000 and now = 2500 give 1500 &gt; 1440, so a check starts. A stored value of 0 makes the
	/// first run check.
	/// </summary>
	private void OnAbTestUpdate ()
	{
		if (isUpdating) {
			return;
		}
		
		var now = (DateTime.UtcNow - epochStart).TotalMinutes;
		var last = PlayerPrefs.GetInt (LAST_UPDATE + Localization.currentCode, 0);
		var period = TimeSpan.FromHours(PlayerPrefs.GetInt (LAST_UPDATE, 24)).TotalMinutes;
		
		if (now - last > period) {
			// Start update
			StopAllCoroutines();
			StartCoroutine(CheckForUpdatesEnumerator(10.0f));
		}
	}

	/// <summary>
	/// Cleared on every exit path of CheckForUpdatesEnumerator, so CheckForUpdate calls made while
	/// a check is pending are ignored.
	/// </summary>
	private bool isUpdating;

	private IEnumerator CheckForUpdatesEnumerator(float DELAY)
	{
		isUpdating = true;

		yield return new WaitForSeconds (DELAY);

		var now = (DateTime.UtcNow - epochStart).TotalMinutes;

		// Saved before the request, so a failed request still postpones the next check by a full
		// period.
		PlayerPrefs.SetInt (LAST_UPDATE + Localization.currentCode, Mathf.RoundToInt((float) now));
		PlayerPrefs.Save ();
		
		var code = Collection.CookBook.Tag;
		var version = Collection.CookBook.Version.ToString();
		var revision = Collection.CookBook.Revision;
		
		Log.log(this, "Check for ab test updates with values: code:{0}, version:{1}, revision:{2}", code, version, revision);
		
		var rd = new RequestData() { 
			command = COMMAND,
			ab_code = code, 
			version_data = version, 
			revision = revision 
		};
		
		var form = new WWWForm();
		
		try {
			form.AddField("data", JsonUtility.ToJson(rd));
		} catch (Exception e) {
			Debug.LogException(e);
			isUpdating = false;
			yield break;
		}
		
		var web = new WWW(apiUrl, form);
		
		yield return web;
		
		if (!string.IsNullOrEmpty(web.error)) {
			Log.log (this, "Error getting update: {0}", web.error);
			isUpdating = false;
			yield break;
		}

		Log.log(this, "AB update received");

		ResponseData response = null;
		
		// Parse exceptions are only logged; response then stays null and the check below ends the
		// coroutine.
		try {
			response = JsonUtility.FromJson(web.text, typeof(ResponseData)) as ResponseData;
			Log.log(this, web.text);
			if (response.error != 0) {
				Log.log (this, "Error updating ab tests: {0}\n{1}", response.error, response.description);
				isUpdating = false;
				yield break;
			}
			if (string.IsNullOrEmpty(response.url)) {
				Log.log (this, "Translation URL is null: {0}\n{1}", response.error, response.description);
				isUpdating = false;
				yield break;
			}
		} catch (Exception ex) {
			Log.log (this, "Error parsing response: {0}\n{1}", ex.Message, ex.StackTrace);
		}
		if (response == null) {
			isUpdating = false;
			yield break;
		}
		
		Log.log (this, "Translation URL: {0}", response.url);
		
		var update = new WWW(response.url);
		
		yield return update;
		
		if (string.IsNullOrEmpty(update.error)) {
			// An empty body is ignored, leaving the existing cached file in place.
			if (update.bytesDownloaded > 0) {
				// Saved under the tag sent in the request, so LoadAddendum with that code reads it
				// next time.
				var filePath = ABFilePath(code);
				Log.log(this, "{0}, {1}", filePath, update.bytes);
				try {
					File.WriteAllBytes(filePath, update.bytes);
				} catch (Exception exFw ) {
					Log.log(this, exFw);
				}
				Log.log(this, "AB file updated: {0}", filePath);
				Log.log(this, "here we have updated file");
			} else {
				Log.log (this, "Update file is empty :(");
			}
		} else {
			Log.log (this, "Error download updated ab: {0}", update.error);
		}

		isUpdating = false;
	}

	protected override void OnDestroy ()
	{
		StopAllCoroutines ();
		base.OnDestroy ();
	}
}
