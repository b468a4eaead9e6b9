/*
 * Loads a dithering mask texture and binds it as the global shader texture _DitheringMask, and
 * binds it again every Update, in edit mode as well.
 */
using UnityEngine;
using Base.Assets;

[ExecuteInEditMode]
public class DitheringFadeInit : MonoBehaviour
{
	Texture _ditheringMask;
	int _ditheringMaskId;

	void Start()
	{
		_ditheringMask = AssetManager.Instance.Load<Texture>( "Textures/DitheringMask3" );
		_ditheringMaskId = Shader.PropertyToID( "_DitheringMask" );
		Shader.SetGlobalTexture( _ditheringMaskId, _ditheringMask );
	}

	void Update()
	{
		Shader.SetGlobalTexture( _ditheringMaskId, _ditheringMask );
	}
}
