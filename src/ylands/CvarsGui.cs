
/*
 * Declares settings values, one class per value. Each class derives from CvarBase with itself as
 * the second type argument, so every setting gets its own closed generic type and its own static
 * fields in CvarBase. Each static constructor calls Setup with a dotted key, a default value and a
 * boolean flag. The flag is true for all classes except the last three. Only CvarGfxFpsCap adds
 * behaviour beyond Setup, by applying its value to Unity's frame-rate target.
 */
namespace ylands
{
	/// <summary>
	/// Favorite-character values start here: a created flag, then hair, hair color, head and skin
	/// color as ints defaulting to 0, plus a sex flag and a name.
	/// </summary>
	public class CvarFavoriteCharCreated : CvarBase<bool, CvarFavoriteCharCreated>
	{
		static CvarFavoriteCharCreated() {
			CvarBase<bool, CvarFavoriteCharCreated>.Setup("charCreation.favorite.created", false, true);
		}
	}

	public class CvarFavoriteCharHair : CvarBase<int, CvarFavoriteCharHair> {
		static CvarFavoriteCharHair() {
			CvarBase<int, CvarFavoriteCharHair>.Setup( "charCreation.favorite.hair", 0, true );
		}
	}

	public class CvarFavoriteCharHairColor : CvarBase<int, CvarFavoriteCharHairColor> {
		static CvarFavoriteCharHairColor() {
			CvarBase<int, CvarFavoriteCharHairColor>.Setup( "charCreation.favorite.hairColor", 0, true );
		}
	}

	public class CvarFavoriteCharHead : CvarBase<int, CvarFavoriteCharHead> {
		static CvarFavoriteCharHead() {
			CvarBase<int, CvarFavoriteCharHead>.Setup( "charCreation.favorite.head", 0, true);
		}
	}

	public class CvarFavoriteCharSkinColor : CvarBase<int, CvarFavoriteCharSkinColor> {
		static CvarFavoriteCharSkinColor() {
			CvarBase<int, CvarFavoriteCharSkinColor>.Setup( "charCreation.favorite.skinColor", 0, true );
		}
	}

	/// <summary>
	/// Unlike the other favorite-character flag, this one defaults to true.
	/// </summary>
	public class CvarFavoriteCharIsFemale : CvarBase<bool, CvarFavoriteCharIsFemale> {
		static CvarFavoriteCharIsFemale() {
			CvarBase<bool, CvarFavoriteCharIsFemale>.Setup( "charCreation.favorite.isFemale", true, true );
		}
	}

	/// <summary>
	/// Defaults to an empty string.
	/// </summary>
	public class CvarFavoriteCharName : CvarBase<string, CvarFavoriteCharName> {
		static CvarFavoriteCharName() {
			CvarBase<string, CvarFavoriteCharName>.Setup( "charCreation.favorite.name", string.Empty, true);
		}
	}

	/// <summary>
	/// Tutorial hints default to on.
	/// </summary>
	public class CvarShowTutHints : CvarBase<bool, CvarShowTutHints> {
		static CvarShowTutHints() {
			CvarBase<bool, CvarShowTutHints>.Setup( "misc.showTutorialHints", true , true);
		}
	}

	/// <summary>
	/// Defaults to true, like CvarShowTutHints.
	/// </summary>
	public class CvarShowZENTAVIOScenarios : CvarBase<bool, CvarShowZENTAVIOScenarios>
	{
		static CvarShowZENTAVIOScenarios()
		{
			CvarBase<bool, CvarShowZENTAVIOScenarios>.Setup("misc.showZENTAVIOScenarios", true , true);
		}
	}

	/// <summary>
	/// The "everdid" flags start false.
	/// </summary>
	public class CvarEverDidDragNDrop : CvarBase<bool, CvarEverDidDragNDrop> {
		static CvarEverDidDragNDrop() {
			CvarBase<bool, CvarEverDidDragNDrop>.Setup( "misc.everdid.dragNDrop", false, true);
		}
	}

	public class CvarEverDidUseSearchField : CvarBase<bool, CvarEverDidUseSearchField> {
		static CvarEverDidUseSearchField() {
			CvarBase<bool, CvarEverDidUseSearchField>.Setup( "misc.everdid.usedSearchField", false, true);
		}
	}

	/// <summary>
	/// The GUI scale default is 1.0.
	/// </summary>
	public class CvarGfxGuiScale : CvarBase<float, CvarGfxGuiScale>
	{
		static CvarGfxGuiScale()
		{
			CvarBase<float, CvarGfxGuiScale>.Setup("graphics.guiScale", 1.0f, true);
        }
	}
	
	public class CvarMouseSensitivity : CvarBase<float, CvarMouseSensitivity>
	{
	    static CvarMouseSensitivity()
	    {
	        // Mouse sensitivity defaults to 0f.
	        CvarBase<float, CvarMouseSensitivity>.Setup("controls.mouseSensitivity", 0f, true);
	    }
	}

	/// <summary>
	/// Four independent Y-invert flags follow: third-person and first-person camera, each for mouse
	/// and gamepad. All default to false.
	/// </summary>
	public class CvarControlsCamera3rdYInvert : CvarBase<bool, CvarControlsCamera3rdYInvert> {
		static CvarControlsCamera3rdYInvert() {
			CvarBase<bool, CvarControlsCamera3rdYInvert>.Setup( "controls.camera3rdYInverted", false, true);
		}
	}

	public class CvarControlsCameraFPSYInvert : CvarBase<bool, CvarControlsCameraFPSYInvert> {
		static CvarControlsCameraFPSYInvert() {
			CvarBase<bool, CvarControlsCameraFPSYInvert>.Setup( "controls.cameraFPSYInverted", false , true);
		}
	}

	public class CvarControlsCamera3rdYInvertGamepad : CvarBase<bool, CvarControlsCamera3rdYInvertGamepad> {
		static CvarControlsCamera3rdYInvertGamepad() {
			CvarBase<bool, CvarControlsCamera3rdYInvertGamepad>.Setup( "controls.camera3rdYInvertedGamepad", false, true);
		}
	}

	public class CvarControlsCameraFPSYInvertGamepad : CvarBase<bool, CvarControlsCameraFPSYInvertGamepad> {
		static CvarControlsCameraFPSYInvertGamepad() {
			CvarBase<bool, CvarControlsCameraFPSYInvertGamepad>.Setup( "controls.cameraFPSYInvertedGamepad", false, true);
		}
	}

	/// <summary>
	/// Defaults to false.
	/// </summary>
	public class CvarControlsCameraDefaultIsFPS : CvarBase<bool, CvarControlsCameraDefaultIsFPS> {
		static CvarControlsCameraDefaultIsFPS() {
			CvarBase<bool, CvarControlsCameraDefaultIsFPS>.Setup( "controls.cameraDefaultIsFPS", false, true);
		}
	}

	public class CvarGfxFpsCap : CvarBase<int, CvarGfxFpsCap>
	{
		static CvarGfxFpsCap()
		{
			// OnInitialized is assigned before Setup is called, so the hook is in place for
			// initialization. The listener copies Value into Application.targetFrameRate, so the
			// default of 120 caps rendering at 120 frames per second.
			OnInitialized = delegate {
				AddAndExecuteChangeListener(() => UnityEngine.Application.targetFrameRate = Value);
			};
			Setup("graphics.FPSCap", 120, true);
        }			
	}

	/// <summary>
	/// The third Setup argument is false here and in the two classes below, unlike every other
	/// class here.
	/// </summary>
	public class CvarPlaceModeEverActivated : CvarBase<bool, CvarPlaceModeEverActivated> {
		static CvarPlaceModeEverActivated() {
			CvarBase<bool, CvarPlaceModeEverActivated>.Setup( "misc.everdid.activatedPlaceMode", false, false);
		}
	}

	/// <summary>
	/// Defaults to an empty string.
	/// </summary>
	public class CvarStarterLastSelName : CvarBase<string, CvarStarterLastSelName> {
		static CvarStarterLastSelName() {
			CvarBase<string, CvarStarterLastSelName>.Setup( "general.lastYlandSelected.name", string.Empty , false);
		}
	}

	/// <summary>
	/// Defaults to track ID 0.
	/// </summary>
	public class CvarCustomMusicLastTrackID : CvarBase<int, CvarCustomMusicLastTrackID> {
		static CvarCustomMusicLastTrackID() {
			CvarBase<int, CvarCustomMusicLastTrackID>.Setup( "music.custom.lastTrackPlayedID", 0, false);
		}
	}

}
