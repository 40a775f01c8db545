/*
 * Static helpers that turn game values into display strings, most of them TextMeshPro rich text
 * with inline sprite tags. The ToString overloads for Amount, Modifier and Change pass through the
 * float overload, and numbers pass through Format, which shortens large values to K or M.
 * ReplaceWithIcons runs the requirements evaluator over each {name} token, so the icon lookup
 * happens in Collection.GetIcon.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using TMPro;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland {
	public static class DisplayUtil {

		/// <summary>
		/// Sizes the image to the sprite's pixel rect and marks it dirty so the layout rebuilds. A
		/// null sprite leaves the image unchanged.
		/// </summary>
		public static void SetNativeSizeFromSprite(this UnityEngine.UI.Image image, Sprite sprite = null)
		{
			if(sprite != null) {
				float width = sprite.rect.width, height = sprite.rect.height;
				image.rectTransform.sizeDelta = new Vector2(width, height);
				image.SetAllDirty();
			}
		}

		/// <summary>
		/// Regex callback for ReplaceWithIcons: group 1 is the word inside the braces. A known icon
		/// becomes a sprite tag, and an unknown one removes the whole token.
		/// </summary>
		static MatchEvaluator requirements = (Match match) => {
			string value = match.Groups[1].ToString();
			Sprite sprite = Collection.GetIcon<string>(value);

			return sprite != null ? ToString(sprite, true, true, true) : string.Empty;
		};

		/// <summary> Convert PeopleStatType to String </summary>
		public static string ToString(PeopleStatType type, int count) {
			string icon = null;
			// Types other than Person and Bird keep a null icon, so 3 gives "x3".
			switch(type) {
				case PeopleStatType.Person: icon = "@"; break;
				case PeopleStatType.Bird: icon = "$"; break;
			}
			return string.Format("{0}x{1}", icon, count);
		}

		/// <summary> Convert Value to String </summary>
		public static string ToString(float current, float max, bool showCurrent = true, bool showMax = false, bool showSign = true){
			string ret = string.Empty;
			// A sign goes in front only when current is shown alone and is non-zero: 12.2 gives
			// "+13" and -3 gives "-3". Once max is shown there is no sign, so 12.2 of 50 gives
			// "13/50".
			ret = (showCurrent && !showMax && showSign && current != 0) ? (ret + ((current < 0) ? "-" : "+")) : ret;
			ret = (showCurrent) ? (ret + Format(Mathf.CeilToInt(System.Math.Abs(current)))) : ret;
			ret = (showCurrent && showMax) ? (ret + "/") : ret;
			ret = (showMax) ? (ret + Format(Mathf.FloorToInt(System.Math.Abs(max)))) : ret;
			return ret;
		}
		/// <summary> Convert Amount to String </summary>
        public static string ToString(Amount amount, bool showCurrent = true, bool showMax = false) {
            // Unlimited amounts skip the numbers entirely.
            if(amount.Unlimited) return "∞";
            return ToString(amount.Current, amount.Max, showCurrent, showMax);
        }
		/// <summary> Convert Modifier to String </summary>
		public static string ToString(Modifier modifier, bool showCurrent = true, bool showMax = false) {
			return ToString(modifier.Current, modifier.Max, showCurrent, showMax);
		}
		/// <summary> Convert Change to String </summary>
		public static string ToString(Change particle, bool showCurrent = true, bool showMax = false) {
			return ToString(particle.current, particle.max, showCurrent, showMax);
		}
		/// <summary> Convert TimeSpan to String </summary>
        public static string ToString(System.TimeSpan duration, bool useDays = false, bool useHours = true) {
            // Negative spans clamp to zero, which gives "00:00".
            if(duration < System.TimeSpan.Zero) duration = System.TimeSpan.Zero;

            // Units are picked from the largest whole unit that is allowed: 1 day 2 hours gives
            // "01d02h" when useDays is set. With only useHours, 26 h 5 min gives "26h05m", 125 s
            // gives "02:05" and 45 s gives "00:45".
            if(useDays && Mathf.FloorToInt((float)duration.TotalDays) > 0) {
                return string.Format("{0}d{1}h", duration.Days.ToString("00"), duration.Hours.ToString("00"));
            }
			else if(useHours && Mathf.FloorToInt((float)duration.TotalHours) > 0) {
                return string.Format("{0}h{1}m", (duration.Days * 24 + duration.Hours).ToString("00"), duration.Minutes.ToString("00"));
            }
            else if(Mathf.FloorToInt((float)duration.TotalMinutes) > 0) {
                return string.Format("{0}:{1}", Mathf.FloorToInt((float)duration.TotalSeconds / 60.0f).ToString("00"), Mathf.FloorToInt((float)duration.TotalSeconds % 60.0f).ToString("00"));
            }
            else {
                return string.Format("00:{0}", Mathf.FloorToInt((float)duration.TotalSeconds % 60.0f).ToString("00"));
            }
		}
		/// <summary> Convert FacilityProduction to String </summary>
		public static string ToString(ItemModifier modifier) {
			float current = modifier.Current;
			return Format(current) + "/h";
		}

		/// <summary> Convert People to String </summary>
		public static string ToString(List<Person> person) {
			return "@x" + person.Count;
		}

		/// <summary> Convert Float to String </summary>
		public static string Format(float value) {
			// Values below 1000, negatives included, are floored: -3.5 gives "-4".
			if(value < 1000) {
				return Mathf.Floor(value).ToString();
			}
			else if(value >= 1000 && value < 1000000) {
				// Exact thousands drop the decimals: 2000 gives "2K".
				if(Mathf.Approximately((value % 1000), 0)) {
					return string.Format("{0:#}K", (value / 1000.0f));
				}
				else {
					// Other thousands are floored to one decimal through whole hundreds: 1550
					// becomes 15, then 1.5, and gives "1.5K".
					return string.Format("{0:F2}K", (Mathf.FloorToInt(((value) / 100.0f)) / 10f).ToString());
				}
			}
			else if(value >= 1000000) {
				// 2500000 gives "2.50M".
				return string.Format("{0:F2}M", (value / 1000000.0f));
			}
			return string.Empty;
		}

		/// <summary>
		/// Prints the amount rounded up followed by the icon tag. With useAbsolute, -12.3 gives 13;
		/// without it, -12. ignoreCenter defaults to false here, so the sprite is also wrapped in
		/// &lt;b&gt;.
		/// </summary>
		public static string ToString(ShopManager.PriceTag priceTag, bool useAbsolute = true, bool ignoreSize = true, bool ignoreCenter = false) {
			string ret = string.Format("{0} {1}",
				(useAbsolute ? Mathf.CeilToInt(Mathf.Abs(priceTag.value)) : Mathf.CeilToInt(priceTag.value)),
				ToString(priceTag.icon, useAbsolute, ignoreSize, ignoreCenter));
			return ret;
		}

		public static string ToString(Sprite sprite, bool useAbsolute = true, bool ignoreSize = true, bool ignoreCenter = true) {
			// ignoreSize wraps the sprite tag in <i>, and a false ignoreCenter adds <b> around it.
			// With the defaults, a sprite named coin gives <i><sprite name="coin"></i>.
			string ret = string.Format("{3}{1}<sprite name=\"{0}\">{2}{4}", sprite.name, ignoreSize ? "<i>" : string.Empty, ignoreSize ? "</i>" : string.Empty, ignoreCenter ? string.Empty : "<b>", ignoreCenter ? string.Empty : "</b>");
			return ret;
		}

		public static string ReplaceWithIcons(this string input) {
			// Null and empty input are returned unchanged.
			if(string.IsNullOrEmpty(input)) return input;
			string result = string.Empty;

			// Matches a brace-enclosed run of word characters, such as {wood}. The word itself is
			// captured as group 1.
			string pattern = @"{(\w+)}";

			result = Regex.Replace(input, pattern, requirements);
			return result;
		}
	}
}
