/*
 * Static caches and loaders for assets read from the persistent assets directory: pet, god-pet and
 * god Spine AssetBundles, skill and buff effect bundles, battle backgrounds, PNG icons turned into
 * textures or sprites, and OS fonts. Most loaders first check a static dictionary. On a miss they
 * build a path from Config.PersistentAssetsDirectory, read the file's bytes, create the bundle or
 * texture synchronously and store it under an id or path key. The panel builders load a bundle,
 * instantiate its prefab under a parent and attach PetPanel and Pet components. Bundle and icon
 * cache entries stay until the matching Unload method destroys or unloads them, so callers pair
 * loads with those calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using LitJson;
using UnityEngine;
using System.IO;

public class AssetsManager {
    /// <summary>
    /// 技能效果资源
    /// </summary>
    private static Dictionary<string, AssetBundle> SkillEffectAssetsBundles = new Dictionary<string, AssetBundle>();
    /// <summary>
    /// 宠物模型资源文件
    /// </summary>
    private static Dictionary<string, AssetBundle> PetAssetsBundles = new Dictionary<string, AssetBundle>();
    /// <summary>
    /// 女神模型资源文件
    /// </summary>
    private static Dictionary<string, AssetBundle> GodAssetsBundles = new Dictionary<string, AssetBundle>();

    // 宠物小图 cache
    private static Dictionary<string, Texture2D> smalliconCache = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Keyed by pet id; each texture's name is set to the file path it came from, which
    /// CreatePetTeamTextureWithPetId compares to spot a star change.
    /// </summary>
    private static Dictionary<string, Texture2D> teamiconCache = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Keyed by pet id only; the star argument is not part of the key, so the first texture cached
    /// for a pet is returned for any star.
    /// </summary>
    private static Dictionary<string, Texture2D> bigiconCache = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Keyed by god id followed by the star number, e.g. god "12" with star 3 gives "123" and with
    /// star -1 gives "12-1".
    /// </summary>
    private static Dictionary<string, Texture2D> godBannerCache = new Dictionary<string, Texture2D>();

    /// <summary>
    /// Fonts are created on first request and are never removed.
    /// </summary>
    private static Dictionary<string, Font> _fontCache = new Dictionary<string, Font>();
    /// <summary>
    /// Destroys every cached team texture immediately, empties the cache, then asks Unity to unload
    /// assets that nothing references any more.
    /// </summary>
    public static void UnloadTeamIcon() {
        foreach ( KeyValuePair<string, Texture2D> iter in teamiconCache ) {
            UnityEngine.Object.DestroyImmediate( iter.Value );
        }
        teamiconCache.Clear();
        UnityEngine.Resources.UnloadUnusedAssets();
    }


    /// <summary>
    /// Removing a key that is not cached does nothing, since Remove just returns false.
    /// </summary>
    public static void UnloadTeamIcon( string key ) {
        if ( teamiconCache.ContainsKey( key ) ) {
            UnityEngine.Object.DestroyImmediate( teamiconCache[key] );
        }
        teamiconCache.Remove( key );
    }

    /// <summary>
    /// Also clears entries that CreateSpriteFromDocumentPath stored under file paths, since those
    /// share this cache.
    /// </summary>
    public static void UnloadSmallIcon() {
        foreach ( KeyValuePair<string, Texture2D> iter in smalliconCache ) {
            UnityEngine.Object.DestroyImmediate( iter.Value );
        }
        smalliconCache.Clear();
        UnityEngine.Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// The key may be a pet id or a file path, matching whichever loader stored the texture.
    /// </summary>
    public static void UnloadSmallIcon( string key ) {
        if ( smalliconCache.ContainsKey( key ) ) {
            UnityEngine.Object.DestroyImmediate( smalliconCache[key] );
        }
        smalliconCache.Remove( key );
    }

    /// <summary>
    /// Same pattern as UnloadTeamIcon, for the big-icon cache.
    /// </summary>
    public static void UnloadBigIcon() {
        foreach ( KeyValuePair<string, Texture2D> iter in bigiconCache ) {
            UnityEngine.Object.DestroyImmediate( iter.Value );
        }
        bigiconCache.Clear();
        UnityEngine.Resources.UnloadUnusedAssets();
    }

    public static void UnloadBigIcon( string key ) {
        if ( bigiconCache.ContainsKey( key ) ) {
            UnityEngine.Object.DestroyImmediate( bigiconCache[key] );
        }
        bigiconCache.Remove( key );
    }

    /// <summary>
    /// Plain concatenation with no separator, so every relative path passed here must start with
    /// '/', e.g. "/skill/icon/5.png".
    /// </summary>
    private static string fullPath( string path ) {
        return Config.PersistentAssetsDirectory + path;
    }



#region 宠物spine -----------------------------------------

    /// <summary>
    /// True even when the stored bundle is null; LoadPet checks both.
    /// </summary>
    public static bool HasPet( string petId ) {
        return PetAssetsBundles.ContainsKey( petId );
    }

    /// <summary>
    /// 加载宠物spine
    /// </summary>
    public static AssetBundle LoadPet( string petId )
    {
        // A key holding null falls through and reloads from disk, overwriting the entry.
        if ( HasPet( petId ) && PetAssetsBundles[petId] != null ) {
            return AssetsManager.PetAssetsBundles[petId];
        }

        string folderName = "pets/Pet" + petId;
        // e.g. pet id "7" gives <dir>/pets/Pet7/Pet7.<ext>.
        string path = Config.PersistentAssetsDirectory + "/" + folderName + "/Pet" + petId + "." + Config.AssetsBundleExtetion;
        if ( File.Exists( path ) ) {
            byte[] bytes = File.ReadAllBytes( path );
            AssetBundle ab = AssetBundle.CreateFromMemoryImmediate( bytes );
            PetAssetsBundles[petId] = ab;
            return ab;
        }
        
       // A missing file returns null without caching anything, so the next call checks the disk
       // again.
       return null;
    }

    /// <summary>
    /// 卸载宠物spine
    /// </summary>
    public static void UnloadPets() {
		// Unload(true) also unloads every asset already loaded from each bundle, not only the
		// bundle's file data.
		foreach( KeyValuePair<string, AssetBundle> kvp in PetAssetsBundles ) {
			kvp.Value.Unload (true);
		}

		PetAssetsBundles.Clear ();
    }

    /// <summary>
    /// Frees the Spine bundle, team icon and big icon stored under this pet id; the small-icon
    /// entry is left in place.
    /// </summary>
    public static void UnloadPet( string petId ) {
        UnloadSpine(petId);
        UnloadTeamIcon(petId);
        UnloadBigIcon(petId);
    }

    /// <summary>
    /// Also frees god-pet bundles, which share PetAssetsBundles keys.
    /// </summary>
    public static void UnloadSpine(string petId)
    {
        if (PetAssetsBundles.ContainsKey(petId))
        {
            PetAssetsBundles[petId].Unload(true);
            PetAssetsBundles.Remove(petId);
        }
    }
#endregion
    
    public static bool HasGod( string godId ) {
        return GodAssetsBundles.ContainsKey( godId );
    }

    /// <summary>
    /// 加载女神资源
    /// </summary>
    public static AssetBundle LoadGod(string godId) {
        if ( HasGod( godId ) && GodAssetsBundles[godId] != null ) {
            return GodAssetsBundles[godId];
        }

        // e.g. god id "3" gives <dir>/AssetBundles/gods/3.<ext>.
        string path = string.Format( "{0}/AssetBundles/gods/{1}.{2}", Config.PersistentAssetsDirectory, godId, Config.AssetsBundleExtetion );
        if ( File.Exists( path ) ) {
            var bytes = File.ReadAllBytes( path );
            AssetBundle ab = AssetBundle.CreateFromMemoryImmediate( bytes );
            GodAssetsBundles[godId] = ab;
            return ab;
        }

        return null;
    }

    /// <summary>
    /// 卸载女神资源
    /// </summary>
    public static void UnloadGods() {
        foreach ( KeyValuePair<string, AssetBundle> kvp in GodAssetsBundles ) {
            kvp.Value.Unload( true );
        }

        GodAssetsBundles.Clear();
    }

    public static void UnloadGod(string godID) {
        if (GodAssetsBundles.ContainsKey(godID))
        {
            GodAssetsBundles[godID].Unload(true);
            GodAssetsBundles.Remove(godID);
        }
    }

    /// <summary>
    /// 加载assetbundle包
    /// </summary>
    /// <param name="path">包路径</param>
    /// <returns>assetbundle</returns>
    public static AssetBundle LoadBundle( string path )
    {
        // Not cached, so only the caller's reference can unload this bundle; a missing file
        // returns null.
        AssetBundle assetbundle = null;
        if ( System.IO.File.Exists( path ) ) {
            assetbundle = AssetBundle.CreateFromMemoryImmediate( System.IO.File.ReadAllBytes( path ) );
        }

        return assetbundle;
    }

#region LoadSpine
    /// <summary>
    /// 加载宠物Spine包
    /// </summary>
    /// <param name="skeletonId">宠物ID</param>
    /// <returns>assetbundle</returns>
    public static AssetBundle LoadPetBundleWithSkeletonId( string skeletonId )
    {
        AssetBundle assetbundle = null;
        // Unlike LoadPet, a cached null is returned as is rather than reloaded.
        if ( PetAssetsBundles.ContainsKey( skeletonId ) ) {
            assetbundle = PetAssetsBundles[skeletonId];
        } else {

            try {
                string folderName = string.Format( "pets/Pet{0}", skeletonId );
                string path = string.Format( "{0}/{1}/Pet{2}.{3}", Config.PersistentAssetsDirectory, folderName, skeletonId, Config.AssetsBundleExtetion );
                // ReadAllBytes throws for a missing file, which lands in the catch below in place
                // of a File.Exists check.
                assetbundle = AssetBundle.CreateFromMemoryImmediate( File.ReadAllBytes( path ) );
                PetAssetsBundles[skeletonId] = assetbundle;
            }catch( SystemException e ) {
                Utility.Log( "Exceptions on loading pet ( " + skeletonId + " )" + e.ToString() );
                Utility.ShowAlertMessageBox( "冇Spine (DEBUG)", "Exceptions on loading pet ( " + skeletonId + " ):\n" + e.Message,  string.Empty, null , NGUIText.Alignment.Center);
            }
        }

        return assetbundle;
    }
    /// <summary>
    /// 加载宠物Spine包
    /// </summary>
    /// <param name="skeletonId">宠物ID</param>
    /// <returns>assetbundle</returns>
    public static IEnumerator LoadPetBundleAsynWithSkeletonId( string skeletonId, Action<AssetBundle> result)
    {
        // Coroutine form, run through StartCoroutine; result receives the bundle either straight
        // from the cache or after the asynchronous creation finishes.
        AssetBundle assetbundle = null;
        if ( PetAssetsBundles.ContainsKey( skeletonId ) )
        {
            assetbundle = PetAssetsBundles[ skeletonId ];
        }
        else
        {
            string folderName = string.Format( "pets/Pet{0}", skeletonId );
            string path = string.Format( "{0}/{1}/Pet{2}.{3}", Config.PersistentAssetsDirectory, folderName, skeletonId, Config.AssetsBundleExtetion );
            // The file is still read synchronously, and a missing file throws here; only bundle
            // creation is asynchronous.
            byte[] bytes = File.ReadAllBytes(path);
            AssetBundleCreateRequest request = AssetBundle.CreateFromMemory(bytes);
            // Yielding the request suspends the coroutine until Unity finishes creating the
            // bundle.
            yield return request;

            assetbundle = request.assetBundle;
            PetAssetsBundles[skeletonId] = assetbundle;
        }
        result( assetbundle );
    }

    /// <summary>
    /// 加载宠物Spine包
    /// </summary>
    /// <param name="petdata">宠物数据</param>
    /// <returns>assetbundle</returns>
    public static AssetBundle CreatePetPanelObject(GameEngine_Pet.PetSerializedData_v2 petData, bool isPlayer, GameObject parent, Action<PetPanel> result) {
        // Builds a pet display: loads the bundle, instantiates "pet<id>.prefab" under parent,
        // attaches PetPanel and Pet, applies skin and player flag, then hands the panel to result
        // and returns the bundle.
        string skeletonId = petData.pet_id;
        
        if ( petData.IsGodPet ) {
            LoadGodPetBundleWithPetId( skeletonId );
        } else {
            try {
                LoadPetBundleWithSkeletonId( skeletonId );
                string spinePrefab = "pet" + skeletonId + ".prefab";
                // LoadPetBundleWithSkeletonId caches only on success, so a missing key means
                // loading failed and no panel is built.
                if ( !PetAssetsBundles.ContainsKey( skeletonId ) ) {
                    return null;
                }
                GameObject prefab = PetAssetsBundles[skeletonId].LoadAsset( spinePrefab, typeof(GameObject) ) as GameObject;
                GameObject pet = UnityEngine.Object.Instantiate( prefab ) as GameObject;
                // Assigning parent keeps the world transform, so local position and scale are
                // reset afterwards to sit at the parent's origin at unit scale.
                pet.transform.parent = parent.transform;
                pet.transform.localPosition = Vector3.zero;
                pet.transform.localScale = Vector3.one;
                PetPanel panel = pet.AddComponent<PetPanel>();
                // The prefab must contain a "PetBody" child; otherwise FindChild returns null, the
                // .gameObject access throws and the catch below reports it.
                panel._petObject = pet.transform.FindChild( "PetBody" ).gameObject;
                Pet petObject = panel._petObject.AddComponent<Pet>();
                petObject.PetData = petData;
                // SkeletonAnimation is optional; without it no skin is set and Pet.SkeletonAnim
                // stays unassigned.
                Transform tranSkeletonAnimation = panel._petObject.transform.FindChild( "SkeletonAnimation" );
                if ( tranSkeletonAnimation != null ) {
                    SkeletonAnimation _petAnim = tranSkeletonAnimation.GetComponent<SkeletonAnimation>();
                    // Skin name is "Pet" plus the pet id, e.g. "Pet7".
                    _petAnim.Skeleton.SetSkin( "Pet" + petData.pet_id );
                    petObject.SkeletonAnim = _petAnim;
                }

                panel.setIsPlayer( isPlayer );

                // GetComponentsInChildren includes the root, so the whole instantiated hierarchy
                // goes to layer 27.
                foreach( Transform child in pet.GetComponentsInChildren<Transform>() ) {
                    child.gameObject.layer = 27;
                }
                
                // result runs only after the panel is fully set up.
                if ( result != null ) {
                    result( panel );
                }

                return PetAssetsBundles[skeletonId];
            }catch( SystemException e ) {
                Utility.Log( "Exceptions on loading pet ( " + skeletonId + " )" + e.ToString() );
                Utility.ShowAlertMessageBox( "冇Spine (DEBUG)", e.Message, string.Empty, null , NGUIText.Alignment.Center);
            }
        }

        return null;
        
    }

    /// <summary>
    /// Same build steps as CreatePetPanelObject but from a god bundle via LoadGod, using
    /// "pet.prefab" and setting GodData on Pet; a missing bundle builds nothing and returns null,
    /// and exceptions are not caught here.
    /// </summary>
    public static AssetBundle CreateGodPanelObject( GameEngine_Pet.GodSerializedData godData, bool isPlayer, GameObject parent, Action<PetPanel> result) {
        string skeletonId = godData.pet_id;
        AssetBundle ab = LoadGod( skeletonId );
        if ( ab != null ) {
            string spinePrefab = "pet.prefab";
            GameObject prefab = ab.LoadAsset( spinePrefab, typeof( GameObject ) ) as GameObject;
            GameObject pet = UnityEngine.Object.Instantiate( prefab ) as GameObject;
            pet.transform.parent = parent.transform;
            pet.transform.localPosition = Vector3.zero;
            pet.transform.localScale = Vector3.one;
            PetPanel panel = pet.AddComponent<PetPanel>();
            panel._petObject = pet.transform.FindChild( "PetBody" ).gameObject;
            Pet petObject = panel._petObject.AddComponent<Pet>();
            petObject.GodData = godData;
            Transform tranSkeletonAnimation = panel._petObject.transform.FindChild( "SkeletonAnimation" );
            if ( tranSkeletonAnimation != null ) {
                SkeletonAnimation _petAnim = tranSkeletonAnimation.GetComponent<SkeletonAnimation>();
                _petAnim.Skeleton.SetSkin( "Pet" + godData.pet_id );
                petObject.SkeletonAnim = _petAnim;
            }

            panel.setIsPlayer( isPlayer );

            foreach( Transform child in pet.GetComponentsInChildren<Transform>() ) {
                child.gameObject.layer = 27;
            }

            if ( result != null ) {
                result( panel );
            }
        }

        return ab;
    }

    /// <summary>
    /// Like CreateGodPanelObject but sets panel.petId, gives Pet no data, and skips the player
    /// flag, layer change and callback; the panel comes back through the out parameter, which stays
    /// null when the bundle is missing.
    /// </summary>
    public static AssetBundle CreateGodDetialAnimationSpine( GameEngine_Pet.GodBaseInfo godData, GameObject parent, out PetPanel panel) {
        panel = null;
        string skeletonId = godData.pet_id;
        AssetBundle ab = LoadGod( skeletonId );
        if ( ab != null ) {
            string spinePrefab = "Pet.prefab";
            GameObject prefab = ab.LoadAsset( spinePrefab, typeof( GameObject ) ) as GameObject;
            GameObject pet = UnityEngine.Object.Instantiate( prefab ) as GameObject;
            pet.transform.parent = parent.transform;
            pet.transform.localPosition = Vector3.zero;
            pet.transform.localScale = Vector3.one;
            panel = pet.AddComponent<PetPanel>();
            panel.petId = godData.pet_id;
            panel._petObject = pet.transform.FindChild( "PetBody" ).gameObject;
            Pet petObject = panel._petObject.AddComponent<Pet>();
            Transform tranSkeletonAnimation = panel._petObject.transform.FindChild( "SkeletonAnimation" );
            if ( tranSkeletonAnimation != null ) {
                SkeletonAnimation _petAnim = tranSkeletonAnimation.GetComponent<SkeletonAnimation>();
                _petAnim.Skeleton.SetSkin( "Pet" + godData.pet_id );
                petObject.SkeletonAnim = _petAnim;
            }
        }
        return ab;
    }

    /// <summary>
    /// Reads pet_gods/PetGod&lt;id&gt;/Pet&lt;id&gt;.&lt;ext&gt; but caches in PetAssetsBundles, so
    /// a pet and a god pet with the same id share one entry.
    /// </summary>
    public static AssetBundle LoadGodPetBundleWithPetId( string petId )
    {
        AssetBundle assetbundle = null;
        if ( PetAssetsBundles.ContainsKey( petId ) ) {
            assetbundle = PetAssetsBundles[petId];
        } else {

            try {
                string folderName = string.Format( "pet_gods/PetGod{0}", petId );
                string path = string.Format( "{0}/{1}/Pet{2}.{3}", Config.PersistentAssetsDirectory, folderName, petId, Config.AssetsBundleExtetion );
                var bytes = File.ReadAllBytes( path );
                assetbundle = AssetBundle.CreateFromMemoryImmediate( bytes );
                PetAssetsBundles[petId] = assetbundle;
            }catch( SystemException e ) {
                // Failures are only logged, with no alert, and null is returned uncached.
                Utility.Log( "Exceptions on loading pet ( " + petId + " ): " + e.ToString() );
            }
        }
        return assetbundle;
    }
#endregion

#region LoadTexture Sprite
    /// <summary>
    /// Returns null for an empty path, a missing file or any exception while reading or decoding.
    /// </summary>
    public static Texture2D CreateTextureFromDocumentPath( string path, TextureWrapMode wrap = TextureWrapMode.Clamp, FilterMode filter = FilterMode.Bilinear, int aniso = 4 ) {
        if ( !string.IsNullOrEmpty( path ) ) {
            // Drops a query suffix, e.g. "/a.png?v=3" becomes "/a.png", before building the disk
            // path.
            var endParam = path.IndexOf('?');
            if(endParam >= 0 && endParam < path.Length)
            {
                path = path.Substring(0, endParam);
            }

            string uri = fullPath( path );
            if ( File.Exists( uri ) ) {

                try {
                    var bytes = File.ReadAllBytes( uri );
                    // The 2x2 size is only a placeholder; LoadImage resizes the texture to the
                    // image's dimensions.
                    Texture2D tex = new Texture2D( 2, 2, TextureFormat.ARGB32, false );
                    tex.wrapMode = wrap;
                    tex.filterMode = filter;
                    tex.anisoLevel = aniso;
                    tex.LoadImage( bytes );
                    return tex;
                } catch {
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Caches under the path itself in smalliconCache; with cache false a newly loaded texture is
    /// not stored, but an already cached one is still used.
    /// </summary>
    public static Sprite CreateSpriteFromDocumentPath( string path, bool cache = true ) {
        Texture2D tex = null;
        if ( smalliconCache.ContainsKey( path ) ) { 
            tex = smalliconCache[path]; 
        }

        // A cached null and a missing entry both trigger a load from disk.
        if ( tex == null ) {
            tex = CreateTextureFromDocumentPath( path );
        }

        if ( tex != null && cache) {
            smalliconCache[path] = tex;
        }

        // A new Sprite is created on every call, even when the texture came from the cache.
        return CreateSpriteFromTexture( tex );
    }

    public static Sprite CreateSpriteFromTexture( Texture2D texture ) {
        if ( ( texture != null ) ) {
            // Covers the whole texture with the pivot at bottom centre and 1 pixel per unit.
            Sprite t = Sprite.Create( texture, new Rect( 0, 0, texture.width, texture.height ), new Vector2( 0.5f, 0f ), 1.0f );
            return t;
        }

        return null;
    }

    /// <summary>
    /// Tries the star file first, e.g. pet "7" star 2 gives /pets/Pet7/Pet7_2_Big.png, then falls
    /// back to /pets/Pet7/Pet7_Big.png; with star -1 both paths are the same. Loads with trilinear
    /// filtering and anisotropy 16.
    /// </summary>
    public static Texture2D CreatePetBigIconSpriteWithPetId( string petId, int star = -1, bool cache = true ){
        Texture2D retTex = null;
        try {
            if ( bigiconCache.ContainsKey( petId ) ) {
                retTex = bigiconCache[petId];
            }

            if ( retTex == null )
            {
                string path = string.Format("/pets/Pet{0}/Pet{0}{1}_Big.png", petId, star  >= 0 ? "_" + star : string.Empty );
                if ( !System.IO.File.Exists( fullPath( path ) ) ) {
                    path = string.Format("/pets/Pet{0}/Pet{0}_Big.png", petId );
                }

                if ( System.IO.File.Exists( fullPath( path ) ) ) {
                    retTex = CreateTextureFromDocumentPath( path, TextureWrapMode.Clamp, FilterMode.Trilinear, 16 );
                }
            }

            // A null result is not cached, so a missing file is retried on the next call.
            if ( retTex != null && cache ) {
                bigiconCache[petId] = retTex;
            }
        }
        catch{
        }

        return retTex;
    }

    /// <summary>
    /// The sprite's texture is cached in smalliconCache under the resolved path, so each star
    /// variant gets its own entry.
    /// </summary>
    public static Sprite CreatePetTeamSpriteWithPetId( string petId, int star = -1 )
    {
        try
        {
            string path = string.Format("/pets/Pet{0}/Pet{0}{1}_Team.png", petId, star  >= 0 ? "_" + star : string.Empty );
            if ( !System.IO.File.Exists( fullPath( path ) ) ) {
                path = string.Format("/pets/Pet{0}/Pet{0}_Team.png", petId );
            }

            return AssetsManager.CreateSpriteFromDocumentPath( path, true );
        }
        catch( Exception ) {
            return null;
        }
    }
 
	/// <summary>
	/// Team texture cached per pet id, with the texture's name holding its source path.
	/// </summary>
	public static Texture2D CreatePetTeamTextureWithPetId( string petId, int star = -1 )
	{
		try
		{	
			string path = string.Format("/pets/Pet{0}/Pet{0}{1}_Team.png", petId, star  >= 0 ? "_" + star : string.Empty );
			if ( !System.IO.File.Exists( fullPath( path ) ) ) {
				path = string.Format("/pets/Pet{0}/Pet{0}_Team.png", petId );
			}

			// Comparing the name with the resolved path means a different star, and so a different
			// file, reloads and replaces the cached texture.
			if ( teamiconCache.ContainsKey( petId ) && teamiconCache[ petId ] != null && teamiconCache[ petId ].name == path )
			{
				return teamiconCache[ petId ];
			}

			var tex = AssetsManager.CreateTextureFromDocumentPath( path );
			if ( tex != null ) {
				tex.name = path;
				teamiconCache[ petId ] = tex;
			}
			return tex;
		}
		catch( Exception ) {
			return null;
		}
	}

    /// <summary>
    /// Gets the pet icon sprite path.
    /// </summary>
    /// <returns>The pet icon sprite path.</returns>
    /// <param name="petId">Pet identifier.</param>
    /// <param name="star">If set to 0 or greater, then use the star specified image.</param>
    public static string GetPetIconSpritePath( string petId, int star = -1 ) {
        // e.g. pet "7" star 0 gives /pets/Pet7/Pet7_0_Icon.png; if that file is absent the
        // starless /pets/Pet7/Pet7_Icon.png is returned whether or not it exists.
        string path = string.Format( "/pets/Pet{0}/Pet{0}{1}_Icon.png", petId, (star >= 0) ? "_" + star : string.Empty );
        if ( !File.Exists( fullPath( path ) ) )
        {
            path = string.Format( "/pets/Pet{0}/Pet{0}_Icon.png", petId );
        }

        return path;
    }

    /// <summary>
    /// Uses smalliconCache keyed by pet id, beside the path keys CreateSpriteFromDocumentPath
    /// writes into the same dictionary; the star only matters when nothing is cached yet.
    /// </summary>
    public static Texture2D CreatePetIconSpriteWithPetId( string petId, int star = -1, bool cache = true )
    {
        Texture2D retTex = null;
        try {
            if ( smalliconCache.ContainsKey( petId ) ) {
                retTex = smalliconCache[petId];
            } 
            
            if ( retTex == null ) {
                retTex = AssetsManager.CreateTextureFromDocumentPath( GetPetIconSpritePath(petId, star), TextureWrapMode.Clamp, FilterMode.Bilinear);
            } 

            if ( retTex != null && cache ) {
                smalliconCache[petId] = retTex;
            }
        } catch { }

        return retTex;
    }

    public static Sprite CreateGodPetBigIconSpriteWithPetId( string petId )
    {
        try {
            // No star variant or fallback, e.g. god pet "5" gives
            // /pet_gods/PetGod5/5_List_Icon.png.
            string path = string.Format("/pet_gods/PetGod{0}/{0}_List_Icon.png", petId );
            return CreateSpriteFromDocumentPath( path, true );
        }
        catch( Exception ) {
            return null;
        }
    }

    /// <summary>
    /// Not cached; every call reads the file again.
    /// </summary>
    public static Texture2D CreateGodIconTexture( string petId ) {
        string path = string.Format("/pet_gods/PetGod{0}/Battle_Icon.png", petId );
        return AssetsManager.CreateTextureFromDocumentPath( path );
    }

    /// <summary>
    /// Same file as CreateGodIconTexture, but cached by path through CreateSpriteFromDocumentPath.
    /// </summary>
    public static Sprite CreateGodIconSpriteWithPetId( string godId )
    {
        string path = string.Format("/pet_gods/PetGod{0}/Battle_Icon.png", godId );
        return CreateSpriteFromDocumentPath( path, true );
    }

    public static Sprite CreateGodBannerSpriteWithPetId( string godId, int star = -1 )
    {
        // e.g. god "12" star 1 tries /pet_gods/PetGod12/12_1_List_Icon.png, otherwise
        // /pet_gods/PetGod12/List_Icon.png.
        string path = string.Format( "/pet_gods/PetGod{0}/{0}{1}_List_Icon.png", godId, star >= 0 ? "_" + star.ToString() : string.Empty );
        if ( !File.Exists( fullPath( path ) ) ) {
            path = string.Format( "/pet_gods/PetGod{0}/List_Icon.png", godId );
        }
        return CreateSpriteFromDocumentPath( path, true );
    }

    public static Texture2D CreateGodBanner( string godId, int star = -1 ) {
        string key = godId + star.ToString();
        Texture2D tex = null;
        if (godBannerCache.ContainsKey(key)) {
            tex = godBannerCache[key];
        }
        if (tex == null) {
           // Star variants are named List_Icon_s<star>.png, e.g. star 2 gives List_Icon_s2.png;
           // star -1 looks for List_Icon_s-1.png before falling back to List_Icon.png.
           string path = string.Format("/pet_gods/PetGod{0}/List_Icon_s{1}.png", godId, star );
            if ( !File.Exists( fullPath( path ) ) ) {
                path = string.Format("/pet_gods/PetGod{0}/List_Icon.png", godId );
            }
            // A failed load stores null, and the null check above makes the next call try again.
            godBannerCache[key] = tex = AssetsManager.CreateTextureFromDocumentPath( path );
        }

        return tex;
	}

    public static Sprite CreateSkillIconSpriteWithIconId( string iconId )
    {
        string path = "/skill/icon/" + iconId + ".png";
        return CreateSpriteFromDocumentPath( path, true );
    }

    /// <summary>
    /// Create the skill icon texture.
    /// </summary>
    /// <returns>unity texture.</returns>
    /// <param name="iconId">skill icon id.</param>
    public static Texture2D CreateSkillIconTextureWithIconId( string iconId )
    {
        // Not cached, unlike CreateSkillIconSpriteWithIconId, which caches by path.
        string path = "/skill/icon/" + iconId + ".png";
        return AssetsManager.CreateTextureFromDocumentPath( path );
    }

    public static Sprite CreateBuffStatusIconSpriteWithIconId( string iconId )
    {
        string path = "/buff/icon/" + iconId + ".png";
        return CreateSpriteFromDocumentPath( path, true );
    }

    public static Texture2D CreateBuffIconTexture( string iconId )
    {
        string path = "/buff/icon/" + iconId + ".png";
        return AssetsManager.CreateTextureFromDocumentPath( path );
    }

    public static Sprite CreateGuildIconSpriteWithGuildIconId( string iconId )
    {
        // e.g. icon id "4" gives /guild/icon/icon4.png.
        string path = "/guild/icon/icon" + iconId + ".png";
        return CreateSpriteFromDocumentPath( path, true );
    }
#endregion

#region LoadEffectAssets
    /// <summary>
    /// 加载技能效果包
    /// </summary>
    /// <param name="objectName">物体名</param>
    /// <returns>预设物体</returns>
    public static GameObject LoadLSkillEffectAssetWithName( string objectName )
    {
        try {
            AssetBundle assetbundle = null;
            // Normalises the name, e.g. "Fire01\r\n" becomes "fire01", which serves both as cache
            // key and as bundle file name under /skill/.
            string key = objectName.TrimEnd(new char[] { '\r', '\n' }).TrimStart(new char[] {'\r', '\n'}).ToLower();
            if ( SkillEffectAssetsBundles.ContainsKey( key ) ) {
                assetbundle = SkillEffectAssetsBundles[key];
            } else {
                // load from disk
                string path = Config.PersistentAssetsDirectory + "/skill/" + key + "." + Config.AssetsBundleExtetion;
                // A missing file or failed creation leaves nothing cached, so later calls retry.
                if ( System.IO.File.Exists( path ) ) {
                    assetbundle = AssetBundle.CreateFromMemoryImmediate( System.IO.File.ReadAllBytes( path ) );
                    if ( assetbundle != null ) {
                        SkillEffectAssetsBundles[key] = assetbundle;
                    }
                }
            }

            if ( assetbundle != null ) {
                GameObject retObj = null;
                string assetName = key.ToLower() + ".prefab";
                // if asset bundle has multiple prefabs
                foreach( string name in assetbundle.GetAllAssetNames() ) {
                    if ( name.ToLower().EndsWith( assetName ) ) {
                        retObj = assetbundle.LoadAsset( name, typeof( GameObject ) ) as GameObject;
                        if ( retObj != null ) {
                            break;
                        }
                    }
                }

                return retObj;
            }

            return null;

        }
        catch( Exception ) {
            return null;
        }
    }

    /// <summary>
    /// Buff effects share SkillEffectAssetsBundles with skill effects, so a buff and a skill with
    /// the same normalised name share one bundle, from whichever folder loaded first.
    /// </summary>
    public static GameObject LoadLBuffEffectAssetWithName( string objectName )
    {
        AssetBundle assetbundle = null;
        string assetName = objectName.TrimEnd(new char[] { '\r', '\n' }).TrimStart(new char[] {'\r', '\n'}).ToLower();
        if ( SkillEffectAssetsBundles.ContainsKey( assetName ) )
        {
            assetbundle = SkillEffectAssetsBundles[ assetName ];
        }
        else
        {
            try {
                string path = Config.PersistentAssetsDirectory + "/buff/" + assetName + "." + Config.AssetsBundleExtetion;
                // A missing file throws inside ReadAllBytes and the method returns null.
                assetbundle = AssetBundle.CreateFromMemoryImmediate( System.IO.File.ReadAllBytes( path ) );
                SkillEffectAssetsBundles[ assetName ] = assetbundle;
            }catch( Exception ) {
                return null;
            }
        }

        if ( assetbundle != null ) {
            // Unlike skill effects, the prefab is looked up at one fixed path inside the bundle.
            string prefabName = "assets/resources/prefabs/buff/" + assetName.ToLower() + ".prefab";
            return assetbundle.LoadAsset( prefabName, typeof( GameObject ) ) as GameObject;
        }

        return null;
    }
#endregion

#region LoadBattleBackground

    /// <summary>
    /// 加载战斗背景包
    /// </summary>
    /// <param name="battleBgId">战斗背景ID</param>
    /// <returns>assetbundle</returns>
    public static AssetBundle LoadLBattleBackgroundBundleWithId( string battleBgId )
    {
        // e.g. id "3" gives <dir>/AssetBundles/battlebg/bg3.<ext>; the bundle is not cached.
        string path = Config.PersistentAssetsDirectory + "/AssetBundles/battlebg/bg" + battleBgId + "." + Config.AssetsBundleExtetion;
        if ( System.IO.File.Exists( path ) ) {
            byte[] bytes = System.IO.File.ReadAllBytes( path );
            AssetBundle assetbundle = AssetBundle.CreateFromMemoryImmediate( bytes );
            return assetbundle;
        }

        return null;
    }

#endregion

#region Save images

    public static bool HasAsset( string folder, string fileName ) {
        return File.Exists( GetAssetPath( folder, fileName ) );
    }

    public static string GetAssetPath( string folder , string fileName ) {
        // Adds the leading '/' that fullPath needs, e.g. folder "pets" and file "a.png" give
        // <dir>/pets/a.png.
        string path = "/" + folder + "/" + fileName ;
        return fullPath( path );
    }

    public static void SaveImageToDisk( Texture2D texture, string folder, string filename ) {
        byte[] bytes = texture.EncodeToPNG();
        
        // FileMode.Create overwrites an existing file; the folder must already exist, since
        // File.Open creates no directories.
        using(FileStream stream = File.Open(GetAssetPath(folder, filename), FileMode.Create)) {
            using(BinaryWriter writer = new BinaryWriter(stream)) {
                writer.Write(bytes);
            }
        }
    }

#endregion
    public static Font GetFontFromCache(string FontName)
    {
        if (!_fontCache.ContainsKey(FontName))
        {
            // The font is requested at size 50 from the fonts installed in the operating system.
            _fontCache.Add(FontName, Font.CreateDynamicFontFromOSFont(FontName, 50));
        }

        return _fontCache[FontName];
    }
}
