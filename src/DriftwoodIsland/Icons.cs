/*
 * Builds TextMeshPro sprite assets at runtime from the sprites in listText, so text can show
 * inline icons. Sprites are grouped by their texture, each texture becomes one TMP_SpriteAsset
 * with its own material, and every sprite name's hash is mapped to the asset that holds it.
 * GetSpriteAsset builds this map lazily on its first call through the static instance, which Awake
 * sets. ExecuteInEditMode makes Awake, and so lookups, work in the editor as well.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TMPro;

namespace DriftwoodIsland
{
	[ExecuteInEditMode]
	public class Icons : MonoBehaviour 
	{
        /// <summary>
        /// Set in Awake, so the most recently awakened Icons wins. GetSpriteAsset returns null
        /// until some instance has awakened.
        /// </summary>
        public static Icons instance;

        [SerializeField]
        private List<Sprite> list = null;

        [SerializeField]
        private List<Sprite> listText = null;

        /// <summary>
        /// Count of distinct textures found by the last build. It stays zero until
        /// CreateTextMeshProSpriteAssets has run.
        /// </summary>
        private int numOfAtlases;

        /// <summary>
        /// Key is the name hash of a sprite, and the value is the asset of the atlas containing it.
        /// A null map is what tells GetSpriteAsset that no build has happened yet.
        /// </summary>
        private Dictionary<int, TMP_SpriteAsset> spriteAssets;

        public List<Sprite> List { get { return list; } set { list = value; } }

        public List<Sprite> ListText { get { return listText; } set { listText = value; } }

        public int NumOfAtlases { get { return numOfAtlases; } }

        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Expects a hash from TMP_TextUtilities.GetSimpleHashCode of a sprite name, matching the
        /// keys added during the build. It returns null when there is no instance or no sprite has
        /// that name.
        /// </summary>
        public static TMP_SpriteAsset GetSpriteAsset(int hashCode)
        {
            if (instance == null)
            {
                return null;
            }

            if (instance.spriteAssets == null)
            {
                instance.CreateTextMeshProSpriteAssets();
            }

            TMP_SpriteAsset asset = null;
            instance.spriteAssets.TryGetValue(hashCode, out asset);
            return asset;
        }

        public void ClearAtlases()
        {
        }

        public void CreateTextMeshProSpriteAssets()
        {
            // Each call replaces the whole map and creates new assets and materials, so earlier
            // results are not reused.
            spriteAssets = new Dictionary<int, TMP_SpriteAsset>();

            // Sprites that share a texture are grouped into one sprite sheet. A Sprite listed
            // twice is kept once because of the Contains check below.
            var atlasMap = new Dictionary<Texture, List<Sprite>>();
            foreach (var s in listText)
            {
                List<Sprite> sprites = null;
                if (!atlasMap.TryGetValue(s.texture, out sprites))
                {
                    sprites = new List<Sprite>();
                    atlasMap.Add(s.texture, sprites);
                }

                if (!sprites.Contains(s))
                {
                    sprites.Add(s);
                }
            }

            numOfAtlases = atlasMap.Count;

            foreach (var kv in atlasMap)
            {
                List<TMP_Sprite> spriteInfoList = new List<TMP_Sprite>();
                for (int i = 0; i < kv.Value.Count; i++)
                {
                    Sprite s = kv.Value[i];
                    TMP_Sprite spriteInfo = new TMP_Sprite();
                    // The id is the index within this texture's group, so ids restart at 0 for
                    // every asset.
                    spriteInfo.id = i;
                    spriteInfo.name = s.name;
                    spriteInfo.hashCode = TMP_TextUtilities.GetSimpleHashCode(spriteInfo.name);

                    Rect r = s.textureRect;
                    spriteInfo.x = r.x;
                    spriteInfo.y = r.y;
                    spriteInfo.width = r.width;
                    spriteInfo.height = r.height;

                    // Normalised pivot from the bounds: a sprite with bounds.min.x -0.5 and
                    // extents.x 0.5 gives 0.5/1 = 0.5, a centred pivot. The next line turns it
                    // into pixels: with a 64×64 rect that gives x -32 and y 64 - 32 = 32, which
                    // become xOffset and yOffset.
                    Vector2 pivot = new Vector2(-s.bounds.min.x / (s.bounds.extents.x * 2), -s.bounds.min.y / (s.bounds.extents.y * 2));
                    spriteInfo.pivot = new Vector2(-pivot.x * r.width, r.height - (pivot.y * r.height));
                    spriteInfo.sprite = s;
                    spriteInfo.xAdvance = r.width;
                    spriteInfo.scale = 1;
                    spriteInfo.xOffset = spriteInfo.pivot.x;
                    spriteInfo.yOffset = spriteInfo.pivot.y;       

                    spriteInfoList.Add(spriteInfo);
                }

                TMP_SpriteAsset spriteAsset = ScriptableObject.CreateInstance<TMP_SpriteAsset>();
                spriteAsset.hashCode = TMP_TextUtilities.GetSimpleHashCode(spriteAsset.name);
                spriteAsset.spriteSheet = kv.Key;
                spriteAsset.spriteInfoList = spriteInfoList;

                // Each atlas gets its own material, with the atlas texture set as the main
                // texture.
                Shader shader = Shader.Find("Driftwood/Font/Default");
                Material material = new Material(shader);
                material.SetTexture(ShaderUtilities.ID_MainTex, spriteAsset.spriteSheet);
                spriteAsset.material = material;
                material.hideFlags = HideFlags.HideInHierarchy;

                // Registers every sprite name in this group against this asset. When a name hash
                // already exists, from this atlas or an earlier one, the first entry is kept and
                // the duplicate is only logged.
                for (int j = 0; j < spriteInfoList.Count; j++)
                {
                    if (spriteAssets.ContainsKey(spriteInfoList[j].hashCode))
                    {
                        Debug.Log("Duplicate ICON name: " + spriteInfoList[j].name);
                    }
                    else
                    {
                        spriteAssets.Add(spriteInfoList[j].hashCode, spriteAsset);
                    }
                }
            }
        }
    }
}
