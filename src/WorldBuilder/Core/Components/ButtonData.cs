using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using WorldBuilder.AssetManagment;
using WorldBuilder.Signals;
using TMPro;

namespace WorldBuilder.Core.Components
{
	/// <summary>
	///     Component to control buttons within the world builder. Buttons have several interaction modes
	///     and a number of base behaviours for the button controls.
	/// </summary>
	public class ButtonData : DataComponentBase
	{
		/// <summary>
		///     Interaction modes for buttons.
		/// </summary>
		public enum ButtonMode
		{
			/// <summary>
			/// UIMode draws sprites and text, and MeshMode shows the top and bottom models instead;
			/// see ChangeButtonMode.
			/// </summary>
			UIMode,
			MeshMode
		}

		/// <summary>
		///     Location of the icon (image) on the button.
		/// </summary>
		public enum IconPlacement
		{
			Center,
			Left,
			Right,
			Top,
			Bottom
		}

		/// <summary>
		/// Toggled shares Clicked's value, so a toggled button is coloured with m_ClickedColor
		/// through the Clicked case.
		/// </summary>
		public enum IndicatingColor
		{
			Normal,
			Pushed,
			Clicked,
			Deactivated,
			Toggled = Clicked
		}

		[JsonProperty("IsActive")]
		private bool m_IsActive = true;

		public const float STANDARD_WIDTH = 1f;
		public const float STANDARD_HEIGHT = 1f;

		[JsonProperty("ButtonMode")]
		private ButtonMode m_ButtonMode;

		[JsonProperty("ButtonDimensions")]
		private Vector3 m_ButtonDimensions = new Vector3(STANDARD_WIDTH, STANDARD_HEIGHT, 0.05f);

		[JsonProperty("PushMode")]
		private ButtonPhysics.PushMode m_PushMode;

		[JsonProperty("ClickedSoundVolume")]
		private float m_ClickedSoundVolume = 1.0f;

		[JsonProperty("AudioAssetGuid")]
		private string m_AudioAssetGuid;

		private const string FOREGROUND_SORTING_LAYER_NAME = "Foreground";
		private const string BACKGROUND_SORTING_LAYER_NAME = "Background";
		private const string BUTTON_GAME_OBJECT_NAME = "Button";
		private const string PARENT_GAME_OBJECT_NAME = "ButtonParent";
		private const string BUTTON_BASE_GAME_OBJECT_NAME = "ButtonBase";
		private const string BUTTON_FOREGROUND_GAME_OBJECT_NAME = "BaseForeground";
		private const string BUTTON_ICON_GAME_OBJECT_NAME = "Icon";
		private const string BACKGROUND_GAME_OBJECT_NAME = "BaseBackground";
		private const string TEXT_GAME_OBJECT_NAME = "Text";
		private const string BOTTOM_GAME_OBJECT_NAME = "ButtonBottom";
		private const string BOTTOM_RENDERER_GAME_OBJECT_NAME = "BottomRenderer";
		private const string MODEL_TOP_GAME_OBJECT_NAME = "ModelTop";
		private const string MODEL_BOTTOM_GAME_OBJECT_NAME = "ModelBottom";
		private const string DIMENSIONS_GIZMO_GAME_OBJECT_NAME = "DimensionsGizmo";

		[JsonIgnore]
		public ButtonMode CurrentButtonMode => m_ButtonMode;
		[JsonIgnore]
		public ButtonPhysics.PushMode CurrentPushMode => m_PushMode;
		[JsonIgnore]
		public Vector3 ButtonDimensions => m_ButtonDimensions;

		[JsonIgnore]
		public string AudioAssetGuid => m_AudioAssetGuid;

		[JsonProperty("ClickedSignalConnector")]
		private SignalConnector m_ClickedSignalConnector =
			new SignalConnector(SignalTypes.Unknown, SignalTypes.Boolean);

		[JsonIgnore] private ButtonPhysics m_ButtonPhysics;

		[JsonIgnore] private Transform m_Button;

		[JsonIgnore] private Transform m_Base;

		[JsonIgnore] private Transform m_Bottom;

		[JsonIgnore] private Collider m_Collider;

		[JsonIgnore] private bool m_IsInspectorOpen;

		/// <summary>
		///     Getter for the button's SignalConnector.  Do not use lightly.
		/// </summary>
		[JsonIgnore]
		public SignalConnector ClickedSignalConnector => m_ClickedSignalConnector;


		/// <summary>
		///     Getter for the private member m_IsActive.
		/// </summary>
		[JsonIgnore]
		public bool IsActive => m_IsActive;

		/// <summary>
		///     Getter for the private member m_ClickedSoundVolume.
		/// </summary>
		[JsonIgnore]
		public float ClickedSoundVolume => m_ClickedSoundVolume;

		[JsonProperty("IconSize")]
		private float m_IconSize = 0.9f;

		[JsonProperty("IconColor")]
		private Color m_IconColor = Color.white;

		[JsonProperty("Text")]
		private string m_Text;

		[JsonProperty("TextSize")]
		private float m_TextSize = 0.9f;

		[JsonProperty("HorizontalTextAlignment")]
		private HorizontalAlignmentOptions m_HorizontalTextAlignment = HorizontalAlignmentOptions.Center;

		[JsonProperty("VerticalTextAlignment")]
		private VerticalAlignmentOptions m_VerticalTextAlignment = VerticalAlignmentOptions.Middle;

		[JsonProperty("TextColor")]
		private Color m_TextColor = Color.white;

		[JsonProperty("ImageAssetGuid")]
		private string m_ImageAssetGuid;

		[JsonProperty("TextAssetGuid")]
		private string m_TextAssetGuid;

		[JsonProperty("ButtonBackgroundColor")]
		private Color m_ButtonBackgroundColor = Color.gray;

		[JsonProperty("NormalColor")]
		private Color m_NormalColor = Color.white;

		/// <summary>
		/// The JSON key differs from the field name; changing it would drop this colour from saved
		/// data.
		/// </summary>
		[JsonProperty("HighlightColor")]
		private Color m_PushedColor = Color.yellow;

		[JsonProperty("DeactivatedColor")]
		private Color m_DeactivatedColor = Color.red;

		[JsonProperty("ClickedColor")]
		private Color m_ClickedColor = Color.green;

		[JsonProperty("Padding")]
		private float m_Padding = 0.1f;

		[JsonProperty("BorderWidth")]
		private float m_BorderWidth = 0.05f;

		[JsonProperty("ModelTopAssetGuid")]
		private string m_ModelTopAssetGuid;

		[JsonProperty("ModelBottomAssetGuid")]
		private string m_ModelBottomAssetGuid;

		[JsonProperty("UserScaleFactorModelBottom")]
		private float m_UserScaleFactorModelBottom = 1;

		[JsonProperty("UserPositionOffsetModelBottom")]
		private Vector3 m_UserPositionOffsetModelBottom = Vector3.zero;

		[JsonProperty("AlignedPositionModelTop")]
		private Vector3 m_AlignedPositionModelTop = Vector3.zero;

		[JsonProperty("UserRotationModelTop")]
		private Vector3 m_UserRotationModelTop = Vector3.zero;

		[JsonProperty("UserRotationModelBottom")]
		private Vector3 m_UserRotationModelBottom = Vector3.zero;

		/// <summary>
		///     Getter for the private member m_IconPlacement.
		/// </summary>
		[JsonIgnore]
		public IconPlacement CurrentIconPlacement => m_IconPlacement;

		/// <summary>
		///     Getter for the private member m_IconSize.
		/// </summary>
		[JsonIgnore]
		public float IconSize => m_IconSize;

		/// <summary>
		///     Getter for the private member m_IconColor.
		/// </summary>
		[JsonIgnore]
		public Color IconColor => m_IconColor;

		/// <summary>
		///     Getter for the private member m_Text.
		/// </summary>
		[JsonIgnore]
		public string Text => m_Text;

		/// <summary>
		///     Getter for the private member m_TextSize.
		/// </summary>
		[JsonIgnore]
		public float TextSize => m_TextSize;

		/// <summary>
		///     Getter for the private member m_TextColor.
		/// </summary>
		[JsonIgnore]
		public Color TextColor => m_TextColor;

		/// <summary>
		///     Getter for the private member m_HorizontalTextAlignment.
		/// </summary>
		[JsonIgnore]
		public HorizontalAlignmentOptions HorizontalTextAlignment => m_HorizontalTextAlignment;

		/// <summary>
		///     Getter for the private member m_VerticalTextAlignment.
		/// </summary>
		[JsonIgnore]
		public VerticalAlignmentOptions VerticalTextAlignment => m_VerticalTextAlignment;

		/// <summary>
		///     Getter for the private member m_ImageAssetGuid.
		/// </summary>
		[JsonIgnore]
		public string ImageAssetGuid => m_ImageAssetGuid;

		/// <summary>
		///     Getter for the private member m_ButtonBackgroundColor.
		/// </summary>
		[JsonIgnore]
		public Color ButtonBackgroundColor => m_ButtonBackgroundColor;

		/// <summary>
		///     Getter for the private member m_NormalColor.
		/// </summary>
		[JsonIgnore]
		public Color NormalColor => m_NormalColor;

		/// <summary>
		///     Getter for the private member m_PushedColor.
		/// </summary>
		[JsonIgnore]
		public Color PushedColor => m_PushedColor;

		/// <summary>
		///     Getter for the private member m_ClickedColor.
		/// </summary>
		[JsonIgnore]
		public Color ClickedColor => m_ClickedColor;

		/// <summary>
		///     Getter for the private member m_DeactivatedColor.
		/// </summary>
		[JsonIgnore]
		public Color DeactivatedColor => m_DeactivatedColor;

		/// <summary>
		///     Getter for the private member m_Padding.
		/// </summary>
		[JsonIgnore]
		public float Padding => m_Padding;

		/// <summary>
		///     Getter for the private member m_BorderWidth.
		/// </summary>
		[JsonIgnore]
		public float BorderWidth => m_BorderWidth;

		/// <summary>
		///     Getter for the private member m_ModelTopAssetGuid.
		/// </summary>
		[JsonIgnore]
		public string ModelTopAssetGuid => m_ModelTopAssetGuid;

		/// <summary>
		///     Getter for the private member m_ModelBottomAssetGuid.
		/// </summary>
		[JsonIgnore]
		public string ModelBottomAssetGuid => m_ModelBottomAssetGuid;

		/// <summary>
		///     Getter for the private member m_UserScaleFactorModelBottom.
		/// </summary>
		[JsonIgnore]
		public float UserScaleFactorModelBottom => m_UserScaleFactorModelBottom;

		/// <summary>
		///     Getter for the private member m_UserPositionOffsetModelBottom.
		/// </summary>
		[JsonIgnore]
		public Vector3 UserPositionOffsetModelBottom => m_UserPositionOffsetModelBottom;

		/// <summary>
		///     Getter for the private member m_UserRotationModelTop.
		/// </summary>
		[JsonIgnore]
		public Vector3 UserRotationModelTop => m_UserRotationModelTop;

		/// <summary>
		///     Getter for the private member m_UserRotationModelBottom.
		/// </summary>
		[JsonIgnore]
		public Vector3 UserRotationModelBottom => m_UserRotationModelBottom;

		[JsonProperty("IconPlacement")]
		private IconPlacement m_IconPlacement;

		[JsonIgnore] private Transform m_Foreground;

		[JsonIgnore] private Transform m_Background;

		[JsonIgnore] private Transform m_BottomRenderer;

		[JsonIgnore] private SpriteRenderer m_IconSpriteRenderer;

		[JsonIgnore] private SpriteRenderer m_BackgroundSpriteRenderer;

		[JsonIgnore] private SpriteRenderer m_BottomSpriteRenderer;

		[JsonIgnore] private TextMeshPro m_TextMeshPro;

		[JsonIgnore] private Transform m_ModelTop;

		[JsonIgnore] private Transform m_ModelBottom;

		[JsonIgnore] private Transform m_DimensionsGizmo;

		[JsonIgnore] private AudioSource m_AudioSource;

		/// <summary>
		/// Scale and position recorded after fitting the bottom model. The user scale factor and
		/// offset are applied on top of them, so repeated changes do not compound.
		/// </summary>
		[JsonIgnore] private Vector3 m_ModelBottomLocalScale = Vector3.one;

		[JsonIgnore] private Vector3 m_ModelBottomLocalPosition = Vector3.zero;


		/// <summary>
		/// Builds the child hierarchy with default values. AfterDeserialization builds it again
		/// once loaded values are in place.
		/// </summary>
		private void Awake()
		{
			InitButton();
		}

		/// <summary>
		/// InitButton must come first: ChangeButtonMode, ChangePushMode and the connector use the
		/// objects and ButtonPhysics it creates. A mode outside both branches keeps the hierarchy
		/// from Awake.
		/// </summary>
		public override void AfterDeserialization()
		{
			if (m_ButtonMode == ButtonMode.UIMode)
			{
				InitButton();
				ChangeButtonMode(ButtonMode.UIMode);
			}
			else if (m_ButtonMode == ButtonMode.MeshMode)
			{
				InitButton();
				ChangeButtonMode(ButtonMode.MeshMode);
			}

			ChangePushMode(m_PushMode);
			m_ClickedSignalConnector.Setup();
			SetClickedSound(m_AudioAssetGuid);
		}

		public override List<string> GetAssetReferences()
		{
			List<string> guids = new List<string>();
			if (!string.IsNullOrEmpty(m_ImageAssetGuid))
				guids.Add(m_ImageAssetGuid);
			if (!string.IsNullOrEmpty(m_TextAssetGuid))
				guids.Add(m_TextAssetGuid);
			if (!string.IsNullOrEmpty(m_AudioAssetGuid))
				guids.Add(m_AudioAssetGuid);
			if (!string.IsNullOrEmpty(m_ModelTopAssetGuid))
				guids.Add(m_ModelTopAssetGuid);
			if (!string.IsNullOrEmpty(m_ModelBottomAssetGuid))
				guids.Add(m_ModelBottomAssetGuid);
			// Returns null rather than an empty list when nothing is referenced.
			return guids.Count > 0 ? guids : null;
		}

		/// <summary>
		///     Changes the button mode, this is the two dimensional render mode of the button.
		/// </summary>
		/// <param name="buttonMode"> The button mode to be set to </param>
		public void ChangeButtonMode(ButtonMode buttonMode)
		{
			m_ButtonMode = buttonMode;

			if (m_ButtonMode == ButtonMode.UIMode)
			{
				m_Foreground?.gameObject.SetActive(true);
				m_Background?.gameObject.SetActive(true);
				m_BottomRenderer.gameObject.SetActive(true);
				m_ModelTop?.gameObject.SetActive(false);
				m_ModelBottom?.gameObject.SetActive(false);

				SetImage(m_ImageAssetGuid);
				SetText(m_Text);
				ShowDimensionsGizmo(false);
			}
			else if (m_ButtonMode == ButtonMode.MeshMode)
			{
				m_Foreground?.gameObject.SetActive(false);
				m_Background?.gameObject.SetActive(false);
				m_BottomRenderer?.gameObject.SetActive(false);
				m_ModelTop?.gameObject.SetActive(true);
				m_ModelBottom?.gameObject.SetActive(true);

				// The model setters return early unless the mode is MeshMode, which is why
				// m_ButtonMode is assigned first.
				SetModelTop(m_ModelTopAssetGuid);
				SetModelBottom(m_ModelBottomAssetGuid);
				ChangeUserScaleFactorModelBottom(m_UserScaleFactorModelBottom);
				ChangeUserPositionOffsetModelBottom(m_UserPositionOffsetModelBottom);
				ShowDimensionsGizmo(true);
			}
		}

		/// <inheritdoc cref="ButtonPhysics.ChangePushMode(ButtonPhysics.PushMode)"/>
		public void ChangePushMode(ButtonPhysics.PushMode pushMode)
		{
			// m_ButtonPhysics is created in InitButton, so this must not run before it.
			m_ButtonPhysics.ChangePushMode(pushMode);
			m_PushMode = pushMode;
		}

		public void ShowDimensionsGizmo(bool value)
		{
			// The gizmo is visible only in MeshMode while the inspector is open, whatever value is
			// passed.
			if (m_ButtonMode == ButtonMode.UIMode || !m_IsInspectorOpen)
			{
				m_DimensionsGizmo?.gameObject.SetActive(false);
				return;
			}

			if (value)
				m_DimensionsGizmo?.gameObject.SetActive(true);
			else
				m_DimensionsGizmo?.gameObject.SetActive(false);
		}

		public override void OnInspectorClosed()
		{
			m_IsInspectorOpen = false;
			ShowDimensionsGizmo(false);
		}

		public override void OnInspectorOpened()
		{
			m_IsInspectorOpen = true;
			ShowDimensionsGizmo(true);
		}

		/// <inheritdoc cref="ButtonPhysics.InvokeTestPush(bool)"/>
		public void InvokeTestPush(bool mouseDown)
		{
			m_ButtonPhysics.InvokeTestPush(mouseDown);
		}

		/// <summary>
		///     Set the image (icon) of the button to an image asset (Texture2D or Sprite) via its id.
		/// </summary>
		public void SetImage(Guid imageAssetId)
		{
			// Outside UIMode the call is ignored and m_ImageAssetGuid keeps its previous value.
			if (m_ButtonMode != ButtonMode.UIMode)
				return;
			if (m_IconSpriteRenderer == null)
				return;

			m_IconSpriteRenderer.enabled = true;
			// Counter-scales against the Button transform so the icon is not stretched: dimensions
			// (2, 1) give an icon scale of (0.5, 1).
			m_IconSpriteRenderer.gameObject.transform.localScale =
				new Vector3(1.0f / m_ButtonDimensions.x, 1.0f / m_ButtonDimensions.y, 1.0f);

			if (imageAssetId == Guid.Empty)
			{
				SetNoIcon();
				return;
			}

			//Texture assets are wonky, if we get an empty it could be because it is a sprite... yes.
			Texture2D texture = this.GetObjectFromAssetGuid<Texture2D>(imageAssetId);
			if (texture == null)
			{
				var frame = this.GetObjectFromAssetGuid<TextureFrame>(imageAssetId);
				if (frame == null)
				{
					SetNoIcon();
					return;
				}

				texture = frame.Texture;
				if (texture == null)
				{
					SetNoIcon();
					return;
				}
			}

			// The guid is stored only after a texture is found; every failure path clears it
			// through SetNoIcon.
			m_ImageAssetGuid = imageAssetId.ToString();

			SetTextPlacement(m_IconPlacement);
			if (m_IconPlacement == IconPlacement.Center)
				SetTextVisibility(false);

			// Determine how large each texel is in world space on the range [-ppu,ppu]
			// PPU is used in Unity as the units for the size of the image, for a height=2 ppu=2. Since
			// Our image is 1x1 we have to possible maximums on both x, and x.
			// Based on source position and the alignment it has, we set the max to the proper value.
			// Then we take that shorter size, and apply the icon size to that size.
			// Finally we have the ppu, and need to get a unit size for one pixel, so take 2/ppu
			float ppu = GetSpritePixelsPerUnitForIconPlacement(m_IconPlacement, texture.width, texture.height);
			// A smaller icon size lowers ppu and enlarges the sprite. A 256x256 texture centred on
			// a 1x1 button gives ppu 256 (one unit); icon size 0.5 gives ppu 512 (half a unit).
			ppu /= m_IconSize;

			m_IconSpriteRenderer.sprite = Sprite.Create(
				texture,
				new Rect(0, 0, texture.width, texture.height),
				GetSpritePivotForIconPlacement(m_IconPlacement),
				ppu
			);
		}

		/// <inheritdoc cref="SetImage(System.Guid)"/>
		public void SetImage(string guidString)
		{
			if (string.IsNullOrEmpty(guidString))
			{
				SetImage(Guid.Empty);
				return;
			}

			SetImage(Guid.Parse(guidString));
		}

		/// <summary>
		///     Changes the icon placement (position, alignment), of the icon above the button.
		/// </summary>
		/// <param name="iconPlacement"> The placement (position, alignment) to change to. </param>
		public void ChangeIconPlacement(IconPlacement iconPlacement)
		{
			m_IconPlacement = iconPlacement;
			if (m_IconSpriteRenderer == null)
				return;
			if (string.IsNullOrEmpty(m_ImageAssetGuid))
				return;

			// This is a hack to update the image placement. would be faster to calculate, but I don't know that math...
			SetImage(Guid.Parse(m_ImageAssetGuid));
			SetTextPlacement(m_IconPlacement);

			if (iconPlacement == IconPlacement.Center)
			{
				SetTextVisibility(false);
				return;
			}

			SetTextVisibility(true);
		}

		/// <summary>
		///     Changes the icon size to a value between 1 and 0; a value less than 0 or greater than 1 does nothing.
		/// </summary>
		/// <param name="iconSize"> The size of the image to be changed to. </param>
		public void ChangeIconSize(float iconSize)
		{
			// The accepted range is (0, 1]; zero is rejected because SetImage divides ppu by the
			// icon size.
			if (iconSize <= 0.0f || iconSize > 1)
				return;
			m_IconSize = iconSize;
			// Re-resolves the current guid so the new size applies. A null guid clears the icon.
			SetImage(m_ImageAssetGuid);
		}

		/// <summary>
		///     Changes the color of the icon (button image).
		/// </summary>
		/// <param name="color"> The new color of the icon. </param>
		public void ChangeIconColor(Color color)
		{
			m_IconColor = color;
			if (m_IconSpriteRenderer == null)
				return;
			m_IconSpriteRenderer.color = m_IconColor;
		}


		/// <summary>
		///     Sets the background color of the foreground sprite renderer.
		/// </summary>
		/// <param name="color"> The color for the foreground sprite renderer. </param>
		public void SetButtonBackgroundColor(Color color)
		{
			if (m_BackgroundSpriteRenderer == null)
				return;

			// A 2x2 texture at 2 pixels per unit makes a 1x1 unit sprite, so the transform scale
			// alone sets its drawn size.
			Texture2D texture = CreateTexture(color, 2, 2);
			float width = texture.width;
			float height = texture.height;
			float max = Mathf.Max(width, height);

			m_BackgroundSpriteRenderer.sprite = Sprite.Create(
				texture,
				new Rect(0, 0, texture.width, texture.height),
				new Vector2(0.5f, 0.5f),
				max
			);

			m_ButtonBackgroundColor = color;
		}

		/// <summary>
		///     Sets the background color of the border sprite renderer.
		/// </summary>
		/// <param name="color"> The color for the border sprite renderer. </param>
		public void SetButtonBottomColor(Color color)
		{
			// The colour is not stored here; each indicating state keeps its own field.
			if (m_BottomSpriteRenderer == null)
				return;

			Texture2D texture = CreateTexture(color, 2, 2);
			float width = texture.width;
			float height = texture.height;
			float max = Mathf.Max(width, height);

			m_BottomSpriteRenderer.sprite = Sprite.Create(
				texture,
				new Rect(0, 0, texture.width, texture.height),
				new Vector2(0.5f, 0.5f),
				max
			);
		}

		public void ChangeIndicatingColor(IndicatingColor indicatingColor)
		{
			// Toggled equals Clicked, so it needs no case of its own.
			switch (indicatingColor)
			{
				case IndicatingColor.Normal:
					SetButtonBottomColor(m_NormalColor);
					break;
				case IndicatingColor.Pushed:
					SetButtonBottomColor(m_PushedColor);
					break;
				case IndicatingColor.Clicked:
					SetButtonBottomColor(m_ClickedColor);
					break;
				case IndicatingColor.Deactivated:
					SetButtonBottomColor(m_DeactivatedColor);
					break;
			}
		}

		public void ChangeNormalColor(Color color)
		{
			m_NormalColor = color;
			// Only the normal colour repaints at once; the other state colours are stored and used
			// on the next state change.
			SetButtonBottomColor(color);
		}

		public void ChangeDeactivatedColor(Color color)
		{
			m_DeactivatedColor = color;
		}

		public void ChangePushedColor(Color color)
		{
			m_PushedColor = color;
		}

		public void ChangeClickedColor(Color color)
		{
			m_ClickedColor = color;
		}

		public void SetTextAsset(Asset textAsset)
		{
			// && binds tighter than ||: this returns for a null asset, or for one that is neither
			// Text nor TextObject.
			if (textAsset == null || textAsset.MetaData.AssetType != AssetTypes.Text &&
			    textAsset.MetaData.AssetType != AssetTypes.TextObject)
				return;
			m_TextAssetGuid = textAsset.MetaData.Id.ToString();
		}

		/// <summary>
		///     Set the text of the button via a string.
		/// </summary>
		/// <param name="text"> The text that will be displayed on the button. </param>
		public void SetText(string text)
		{
			m_Text = text;
			if (m_TextMeshPro == null)
				return;

			m_TextMeshPro.text = text;

			// Empty text skips placement and visibility, keeping the previous layout.
			if (string.IsNullOrEmpty(m_Text))
				return;

			SetTextPlacement(m_IconPlacement);
			// Text is hidden only behind a centred icon, where the two would overlap.
			if (m_IconPlacement == IconPlacement.Center && !string.IsNullOrEmpty(m_ImageAssetGuid) &&
			    Guid.Parse(m_ImageAssetGuid) != Guid.Empty)
				SetTextVisibility(false);
			else
				SetTextVisibility(true);
		}


		/// <summary>
		///     Changes the text size to a value between 1 and 0; a value less than 0 or greater than 1 does nothing.
		/// </summary>
		/// <param name="textSize"> The size of the text to be changed to. </param>
		public void ChangeTextSize(float textSize)
		{
			// The accepted range is (0, 1].
			if (textSize <= 0.0f || textSize > 1)
				return;
			m_TextSize = textSize;
			SetText(m_Text);
		}

		/// <summary>
		///     Changes the horizontal alignment of the text that will be displayed on the button.
		/// </summary>
		/// <param name="horizontalAlignment"> The new horizontal alignment the button text. </param>
		public void ChangeTextAligmentHorizontal(HorizontalAlignmentOptions horizontalAlignment)
		{
			m_HorizontalTextAlignment = horizontalAlignment;
			if (m_TextMeshPro == null)
				return;
			m_TextMeshPro.horizontalAlignment = horizontalAlignment;
		}

		/// <summary>
		///     Changes the vertical alignment of the text that will be displayed on the button.
		/// </summary>
		/// <param name="verticalAlignment"> The new vertical alignment the button text. </param>
		public void ChangeTextAligmentVertical(VerticalAlignmentOptions verticalAlignment)
		{
			m_VerticalTextAlignment = verticalAlignment;
			if (m_TextMeshPro == null)
				return;
			m_TextMeshPro.verticalAlignment = verticalAlignment;
		}

		/// <summary>
		///     Changes the color of the text that will be displayed on the button.
		/// </summary>
		/// <param name="color"> The new font color to use for the button's text. </param>
		public void ChangeTextColor(Color color)
		{
			m_TextColor = color;
			if (m_TextMeshPro == null)
				return;
			m_TextMeshPro.color = m_TextColor;
		}

		/// <summary>
		///     Set the padding to create gap between background and foreground color
		/// </summary>
		public void ChangePadding(float value)
		{
			if (value < 0 || value > 0.5f)
				return;
			m_Padding = value;
			// Padding shrinks the foreground: 0.1 gives a scale of 0.9.
			m_Foreground.localScale = new Vector3(1 - m_Padding, 1 - m_Padding, m_Foreground.localScale.z);
		}

		/// <summary>
		///     Set the border width size to create outline for the button
		/// </summary>
		public void ChangeBorderWidth(float value)
		{
			if (value < 0 || value > 0.5f)
				return;
			m_BorderWidth = value;
			// The border enlarges the bottom renderer: 0.05 gives a scale of 1.05, so 0.025 shows
			// on each side.
			m_BottomRenderer.localScale =
				new Vector3(1 + m_BorderWidth, 1 + m_BorderWidth, m_BottomRenderer.localScale.z);
		}


		/// <summary>
		/// Changes the size of the buttons top (base[+fore]), bottom, and corresponding user models to the given value.
		/// </summary>
		/// <param name="oldSize"> The original value </param>
		/// <param name="newSize"> The value to change the size to </param>
		public void ChangeButtonDimensions(Vector3 oldSize, Vector3 newSize)
		{
			m_ButtonDimensions = newSize;
			// Text, icon and models are all counter-scaled against these dimensions, so each is
			// rebuilt. Bottom scale and offset come last because SetModelBottom resets their base.
			m_Button.localScale = m_ButtonDimensions;
			m_ButtonPhysics.Setup();
			SetText(m_Text);
			SetImage(m_ImageAssetGuid);
			SetModelTop(m_ModelTopAssetGuid);
			SetModelBottom(m_ModelBottomAssetGuid);
			ChangeUserScaleFactorModelBottom(m_UserScaleFactorModelBottom);
			ChangeUserPositionOffsetModelBottom(m_UserPositionOffsetModelBottom);
		}


		/// <summary>
		///     Set the button's click audio clip.
		/// </summary>
		public void SetClickedSound(Guid audioAssetId)
		{
			if (audioAssetId == Guid.Empty)
			{
				SetNoClickedSound();
				return;
			}

			AudioClip clip = this.GetObjectFromAssetGuid<AudioClip>(audioAssetId);
			if (clip == null)
			{
				SetNoClickedSound();
				return;
			}

			// The guid is stored only when the clip resolves, and the AudioSource is added on the
			// first successful clip.
			m_AudioAssetGuid = audioAssetId.ToString();
			if (m_AudioSource == null)
				m_AudioSource = this.AddOrGetComponent<AudioSource>();
			m_AudioSource.clip = clip;
			m_AudioSource.volume = m_ClickedSoundVolume;
		}

		/// <inheritdoc cref="SetClickedSound(System.Guid)"/>
		public void SetClickedSound(string guidString)
		{
			if (string.IsNullOrEmpty(guidString))
			{
				SetClickedSound(Guid.Empty);
				return;
			}

			SetClickedSound(Guid.Parse(guidString));
		}

		/// <inheritdoc cref="ButtonPhysics.SetIsActive(bool)"/>
		public void ChangeIsActive(bool isActive)
		{
			m_IsActive = isActive;
			m_ButtonPhysics?.SetIsActive(m_IsActive);
			ChangeIndicatingColor(m_IsActive 
					? IndicatingColor.Normal 
					: IndicatingColor.Deactivated);
		}

		/// <summary>
		///     Change the volume of the clicked sound if the clip exists.  Between 0 and 1.
		/// </summary>
		/// <param name="volume"> The volume to set to; a value outside of 0 and 1 will do nothing.</param>
		public void ChangeClickedSoundVolume(float volume)
		{
			// The accepted range is [0, 1], inclusive on both ends.
			if (volume < 0.0f || volume > 1.0f)
				return;

			m_ClickedSoundVolume = volume;

			if (m_AudioSource == null)
				return;

			m_AudioSource.volume = m_ClickedSoundVolume;
		}

		/// <summary>
		///     Sets the model for the button's top (on through the layer) to the provided GUID;
		///     If used on a game object that already has one, it will replace it with the currently selected one. 
		/// </summary>
		/// <param name="modelTopAssetGuid"> The GUID of the model asset to use; Using an empty GUID will have the same effect as <seealso cref="SetNoModelTop"/>. </param>
		public string SetModelTop(Guid modelTopAssetGuid)
		{
			// Returns the renderer error message when the model is rejected, an empty string on
			// success, and null when no model was tried.
			if (m_ButtonMode != ButtonMode.MeshMode)
				return null;
			if (modelTopAssetGuid == Guid.Empty)
			{
				SetNoModelTop();
				return null;
			}

			GameObject go = this.GetObjectFromAssetGuid<GameObject>(modelTopAssetGuid);
			if (go == null)
			{
				SetNoModelTop();
				return null;
			}

			m_ModelTopAssetGuid = modelTopAssetGuid.ToString();

			// Destroy takes effect at the end of the frame, so the old model can still exist
			// alongside the new one until then.
			Destroy(m_ModelTop?.gameObject);
			m_ModelTop = null;

			Transform model = InstantiateModel(go, m_Base, MODEL_TOP_GAME_OBJECT_NAME);

			string message = "";
			Renderer rendererModel = GetRenderer(model, ref message);
			if (rendererModel == null)
			{
				Destroy(model.gameObject);
				SetNoModelTop();
				return message;
			}

			rendererModel.gameObject.transform.localRotation = Quaternion.Euler(m_UserRotationModelTop);

			// The model's own collider is removed and replaced below by a convex trigger
			// MeshCollider.
			Collider colliderModel = rendererModel.gameObject.GetComponent<Collider>();
			if (colliderModel != null)
			{
				Destroy(colliderModel);
			}

			ScaleFitModelXY(model, rendererModel);
			SetCollider(rendererModel);

			m_ModelTop = model;
			AlignModelWithColliderToReference((MeshCollider)m_Collider, m_ModelTop, m_Base);
			// The bottom model is shown only while a top model exists; SetNoModelTop hides it
			// again.
			if (m_ModelBottom != null)
				m_ModelBottom.gameObject.SetActive(true);

			return message;
		}

		/// <inheritdoc cref="SetModelTop(System.Guid)"/>
		public void SetModelTop(string guidString)
		{
			if (string.IsNullOrEmpty(guidString))
			{
				SetModelTop(Guid.Empty);
				return;
			}

			SetModelTop(Guid.Parse(guidString));
		}

		/// <summary>
		///     Sets the model for the button's bottom (behind the top) to the provided GUID;
		///     If used on a game object that already has one, it will replace it with the currently selected one. 
		/// </summary>
		/// <param name="modelBottomAssetGuid"> The GUID of the model asset to use; Using an empty GUID will have the same effect as <seealso cref="SetNoModelTop"/>. </param>
		public string SetModelBottom(Guid modelBottomAssetGuid)
		{
			if (m_ButtonMode != ButtonMode.MeshMode)
				return null;
			if (modelBottomAssetGuid == Guid.Empty)
			{
				SetNoModelBottom();
				return null;
			}

			GameObject go = this.GetObjectFromAssetGuid<GameObject>(modelBottomAssetGuid);
			if (go == null)
			{
				SetNoModelBottom();
				return null;
			}

			m_ModelBottomAssetGuid = modelBottomAssetGuid.ToString();

			Destroy(m_ModelBottom?.gameObject);
			m_ModelBottom = null;

			Transform model = InstantiateModel(go, m_Bottom, MODEL_BOTTOM_GAME_OBJECT_NAME);

			string message = "";
			Renderer modelRend = GetRenderer(model, ref message);
			if (modelRend == null)
			{
				Destroy(model.gameObject);
				SetNoModelBottom();
				return message;
			}

			Collider colliderModel = modelRend.gameObject.GetComponent<Collider>();
			if (colliderModel != null)
				Destroy(colliderModel);

			modelRend.gameObject.transform.localRotation = Quaternion.Euler(m_UserRotationModelBottom);

			ScaleFitModelXY(model, modelRend);

			m_ModelBottom = model;
			// Alignment runs before the scale and position are recorded, so the recorded base
			// already includes fitting and alignment.
			AlignModelToReference(m_ModelBottom, m_Bottom, modelRend);
			if (m_ModelTop == null)
				m_ModelBottom.gameObject.SetActive(false);

			m_ModelBottomLocalScale = m_ModelBottom.localScale;
			m_ModelBottomLocalPosition = m_ModelBottom.localPosition;

			return message;
		}

		/// <inheritdoc cref="SetModelBottom(System.Guid)"/>
		public void SetModelBottom(string guidString)
		{
			if (string.IsNullOrEmpty(guidString))
			{
				SetModelBottom(Guid.Empty);
				return;
			}

			SetModelBottom(Guid.Parse(guidString));
		}


		/// <summary>
		///     Set the user's scale factor (multiplies original size) for the button's bottom model.
		/// </summary>
		/// <param name="scale"> The value the model scale is scaled by; Values lower than 0.001 do nothing.</param>
		public void ChangeUserScaleFactorModelBottom(float scale)
		{
			// Factors below 0.001 are ignored.
			if (scale < 0.001f)
				return;

			m_UserScaleFactorModelBottom = scale;

			if (m_ModelBottom == null)
				return;

			// Scales relative to the fitted size: a fitted scale of 0.2 with factor 1.5 gives 0.3.
			m_ModelBottom.localScale = scale * m_ModelBottomLocalScale;
		}

		/// <summary>
		///     Change the user's positional offset for the button's bottom model.
		/// </summary>
		/// <param name="offset"> The offset from the center of the bottom to place the model. </param>
		public void ChangeUserPositionOffsetModelBottom(Vector3 offset)
		{
			m_UserPositionOffsetModelBottom = offset;

			// The offset is stored either way but applied only while both models exist.
			if (m_ModelBottom == null || m_ModelTop == null)
				return;

			// The model sits under the scaled Button, so the offset is divided by the dimensions:
			// an x dimension of 2 turns an offset of 0.4 into a local 0.2.
			Vector3 normalizedOffset = new Vector3(
				offset.x * 1.0f / m_ButtonDimensions.x,
				offset.y * 1.0f / m_ButtonDimensions.y,
				offset.z * 1.0f / m_ButtonDimensions.z
			);

			m_ModelBottom.localPosition = m_ModelBottomLocalPosition + normalizedOffset;
		}

		/// <summary>
		///     Change the model (top) rotation.
		/// </summary>
		/// <param name="rotation"> The rotation in (-180, 180] of each of the axes; A value outside of those bounds will do nothing. </param>
		public void ChangeUserRotationModelTop(Vector3 rotation)
		{
			// Each axis must lie in [-180, 180].
			if (rotation.x < -180 || rotation.x > 180 ||
			    rotation.y < -180 || rotation.y > 180 ||
			    rotation.z < -180 || rotation.z > 180)
				return;

			m_UserRotationModelTop = rotation;

			// The rotation is applied by rebuilding the model, because fitting and alignment
			// depend on the rotated bounds.
			SetModelTop(m_ModelTopAssetGuid);
		}

		/// <summary>
		///     Change the model (bottom) rotation.
		/// </summary>
		/// <param name="rotation"> The rotation in (-180, 180] of each of the axes; A value outside of those bounds will do nothing. </param>
		public void ChangeUserRotationModelBottom(Vector3 rotation)
		{
			if (rotation.x < -180 || rotation.x > 180 ||
			    rotation.y < -180 || rotation.y > 180 ||
			    rotation.z < -180 || rotation.z > 180)
				return;

			m_UserRotationModelBottom = rotation;

			// SetModelBottom resets scale and position to the fitted values, so the user scale and
			// offset are applied again afterwards.
			SetModelBottom(m_ModelBottomAssetGuid);
			ChangeUserScaleFactorModelBottom(m_UserScaleFactorModelBottom);
			ChangeUserPositionOffsetModelBottom(m_UserPositionOffsetModelBottom);
		}

		/// <summary>
		/// Destroy is deferred, so old children still exist during this frame. Build order matters:
		/// each Change* call below needs the object it edits to be assigned already.
		/// </summary>
		private void InitButton()
		{
			foreach (Transform child in transform)
				Destroy(child.gameObject);

			gameObject.name = PARENT_GAME_OBJECT_NAME;
			gameObject.layer = INTERACTABLE_LAYER;
			
			GameObject button = new GameObject();
			button.name = BUTTON_GAME_OBJECT_NAME;
			button.transform.parent = transform;
			button.transform.localPosition = Vector3.zero;
			button.transform.localRotation = Quaternion.identity;
			button.transform.localScale = m_ButtonDimensions;
			button.layer = INTERACTABLE_LAYER;
			m_Button = button.transform;
			SetBoxCollider(button);
			Rigidbody rb = button.AddComponent<Rigidbody>();
			rb.useGravity = false;
			rb.interpolation = RigidbodyInterpolation.None;
			rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
			// A kinematic rigidbody lets the trigger colliders report contacts without physics
			// moving the button.
			rb.isKinematic = true;

			GameObject buttonBase = new GameObject();
			buttonBase.name = BUTTON_BASE_GAME_OBJECT_NAME;
			buttonBase.transform.parent = button.transform;
			buttonBase.transform.localPosition = Vector3.zero;
			buttonBase.transform.localRotation = Quaternion.identity;
			buttonBase.transform.localScale = Vector3.one;
			buttonBase.layer = INTERACTABLE_LAYER;
			m_Base = buttonBase.transform;

			GameObject foreground = new GameObject();
			foreground.name = BUTTON_FOREGROUND_GAME_OBJECT_NAME;
			foreground.transform.parent = buttonBase.transform;
			foreground.transform.localPosition = Vector3.zero;
			foreground.transform.localRotation = Quaternion.identity;
			foreground.transform.localScale = Vector3.one;
			foreground.layer = INTERACTABLE_LAYER;
			m_Foreground = foreground.transform;

			// Runs only after m_Foreground is assigned, since ChangePadding scales it.
			ChangePadding(m_Padding);

			GameObject background = new GameObject();
			background.name = BACKGROUND_GAME_OBJECT_NAME;
			background.transform.parent = buttonBase.transform;
			background.transform.localPosition = Vector3.zero;
			background.transform.localRotation = Quaternion.identity;
			background.transform.localScale = Vector3.one;
			background.layer = INTERACTABLE_LAYER;
			m_Background = background.transform;

			GameObject icon = new GameObject();
			icon.name = BUTTON_ICON_GAME_OBJECT_NAME;
			icon.transform.parent = foreground.transform;
			icon.transform.localPosition = Vector3.zero;
			icon.transform.localRotation = Quaternion.identity;
			icon.transform.localScale = Vector3.one;
			icon.layer = INTERACTABLE_LAYER;
			
			GameObject text = new GameObject();
			text.name = TEXT_GAME_OBJECT_NAME;
			text.transform.parent = foreground.transform;
			text.transform.localPosition = Vector3.zero;
			text.transform.localRotation = Quaternion.identity;
			text.transform.localScale = Vector3.one;
			text.layer = INTERACTABLE_LAYER;
			
			// The icon and text sit in the foreground sorting layer at order 1, so they draw over
			// the background sprite.
			m_IconSpriteRenderer = icon.AddComponent<SpriteRenderer>();
			m_IconSpriteRenderer.sortingLayerName = FOREGROUND_SORTING_LAYER_NAME;
			m_IconSpriteRenderer.sortingOrder = 1;
			ChangeIconColor(m_IconColor);
			
			m_BackgroundSpriteRenderer = background.AddComponent<SpriteRenderer>();
			m_BackgroundSpriteRenderer.sortingLayerName = BACKGROUND_SORTING_LAYER_NAME;
			SetButtonBackgroundColor(m_ButtonBackgroundColor);

			m_TextMeshPro = text.AddComponent<TextMeshPro>();
			m_TextMeshPro.enableAutoSizing = true;
			// A minimum of 0 lets auto-sizing shrink text as far as the rect requires.
			m_TextMeshPro.fontSizeMin = 0;
			m_TextMeshPro.sortingLayerID = SortingLayer.NameToID(FOREGROUND_SORTING_LAYER_NAME);
			m_TextMeshPro.sortingOrder = 1;
			ChangeTextAligmentHorizontal(m_HorizontalTextAlignment);
			ChangeTextAligmentVertical(m_VerticalTextAlignment);
			ChangeTextColor(m_TextColor);
			
			RectTransform rt = text.GetComponent<RectTransform>();
			// Initial text rect of two thirds of the button; SetTextPlacement replaces it later.
			rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_ButtonDimensions.x / 1.5f);
			rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_ButtonDimensions.y / 1.5f);

			GameObject buttonBottom = new GameObject();
			buttonBottom.name = BOTTOM_GAME_OBJECT_NAME;
			buttonBottom.transform.parent = button.transform;
			buttonBottom.transform.localScale = Vector3.one;
			// One local unit along +z equals m_ButtonDimensions.z in the Button's parent space,
			// because Button is scaled by the dimensions.
			buttonBottom.transform.localPosition = Vector3.zero + Vector3.forward;
			buttonBottom.transform.localRotation = Quaternion.identity;
			// The bottom is on the default layer, not the interactable one.
			buttonBottom.layer = DEFAULT_LAYER;
			m_Bottom = buttonBottom.transform;

			m_ButtonPhysics = button.AddComponent<ButtonPhysics>();
			// A click pulses the signal true for one frame; toggle and hold pass their state
			// through instead.
			m_ButtonPhysics.RegisterClickedCallback( SetConnectedSignalsToTrueForOneFrame );
			m_ButtonPhysics.RegisterClickedCallback( PlayClickedSound );
			m_ButtonPhysics.RegisterToggledCallback( (isToggled) => { m_ClickedSignalConnector.SetBool(isToggled, true); } );
			m_ButtonPhysics.RegisterToggledCallback( (isToggled) => { PlayClickedSound(); } );
			m_ButtonPhysics.RegisterHeldCallback( (isHeld) => { m_ClickedSignalConnector.SetBool(isHeld, true); } );
			m_ButtonPhysics.RegisterHeldCallback( (isHeld) => { PlayClickedSound(); } );
			m_ButtonPhysics.SetChangeIndicatingColor( ChangeIndicatingColor );
			m_ButtonPhysics.SetTouchBaseTransform( buttonBase.transform );
			m_ButtonPhysics.SetBottomTransform( m_Bottom );
			// Setup runs after the touch base and bottom transforms are set.
			m_ButtonPhysics.Setup();
			m_ButtonPhysics.SetIsActive( m_IsActive );

			GameObject bottomRenderer = new GameObject();
			bottomRenderer.name = BOTTOM_RENDERER_GAME_OBJECT_NAME;
			bottomRenderer.transform.parent = buttonBottom.transform;
			bottomRenderer.transform.localPosition = Vector3.zero;
			bottomRenderer.transform.localRotation = Quaternion.identity;
			bottomRenderer.layer = DEFAULT_LAYER;
			m_BottomRenderer = bottomRenderer.transform;
			// Runs only after m_BottomRenderer is assigned, since ChangeBorderWidth scales it.
			ChangeBorderWidth(m_BorderWidth);

			m_BottomSpriteRenderer = bottomRenderer.AddComponent<SpriteRenderer>();
			// The sprite renderer must exist first, otherwise SetButtonBottomColor returns without
			// painting.
			ChangeIndicatingColor(
				m_IsActive 
					? IndicatingColor.Normal 
					: IndicatingColor.Deactivated);

			GameObject modelTop = new GameObject();
			modelTop.name = MODEL_TOP_GAME_OBJECT_NAME;
			modelTop.transform.parent = m_Base;
			modelTop.transform.localPosition = Vector3.zero;
			modelTop.transform.localRotation = Quaternion.identity;
			modelTop.transform.localScale = Vector3.one;
			modelTop.layer = INTERACTABLE_LAYER;
			m_ModelTop = modelTop.transform;
			// Placeholder model objects stay hidden until MeshMode loads real models.
			m_ModelTop.gameObject.SetActive(false);

			GameObject modelBottom = new GameObject();
			modelBottom.name = MODEL_BOTTOM_GAME_OBJECT_NAME;
			modelBottom.transform.parent = m_Bottom;
			modelBottom.transform.localPosition = Vector3.zero;
			modelBottom.transform.localRotation = Quaternion.identity;
			modelBottom.transform.localScale = Vector3.one;
			modelBottom.layer = DEFAULT_LAYER;
			m_ModelBottom = modelBottom.transform;
			m_ModelBottom.gameObject.SetActive(false);

			GameObject dimensionsGizmo = GameObject.CreatePrimitive(PrimitiveType.Cube);
			dimensionsGizmo.name = DIMENSIONS_GIZMO_GAME_OBJECT_NAME;
			dimensionsGizmo.transform.parent = m_Button;
			// A unit cube centred at z 0.5 spans local depth 0..1, from the base to the bottom.
			dimensionsGizmo.transform.localPosition =
				Vector3.zero + 0.5f * Vector3.forward;
			dimensionsGizmo.transform.localRotation = Quaternion.identity;
			dimensionsGizmo.transform.localScale = Vector3.one;
			Material gizmoMaterial = MaterialHelper.CreateURPLitMaterial();
			gizmoMaterial.color = new Color(m_ClickedColor.r, m_ClickedColor.g, m_ClickedColor.b, 0.2f);
			MaterialHelper.SetSurfaceType(gizmoMaterial, MaterialHelper.SurfaceType.Transparent);
			dimensionsGizmo.GetComponent<Renderer>().material = gizmoMaterial;
			dimensionsGizmo.layer = GIZMO_LAYER;
			// The collider is removed so the gizmo does not take part in physics queries.
			Destroy(dimensionsGizmo.GetComponent<Collider>());
			m_DimensionsGizmo = dimensionsGizmo.transform;
			// Passing true still hides the gizmo unless MeshMode is on and the inspector is open.
			ShowDimensionsGizmo(true);
		}

		private Texture2D CreateTexture(Color color, int width, int height)
		{
			Texture2D texture = new Texture2D(width, height);
			for (int y = 0; y < texture.height; y++)
			for (int x = 0; x < texture.width; x++)
				texture.SetPixel(x, y, color);
			texture.Apply();
			return texture;
		}

		/// <summary>
		///     Returns the offset to use for the pivot of a sprite. This can be used for all iconplacements.
		/// </summary>
		/// <returns> The offset to use for the pivot of the image sprite when the passed in IconPlacement is used. </returns>
		private Vector2 GetSpritePivotForIconPlacement(IconPlacement iconPlacement)
		{
			switch (iconPlacement)
			{
				case ButtonData.IconPlacement.Center:
					return new Vector2(0.5f, 0.5f);
				case ButtonData.IconPlacement.Left:

					// Pivots beyond the sprite edge push it off centre: icon size 0.5 gives x =
					// 1.5, putting the sprite wholly left of centre with a gap of half its width.
					// Icon size 1 gives 1, edge at centre.
					return new Vector2(1f + (1f / m_IconSize - 1f) / 2f, 0.5f);
				case ButtonData.IconPlacement.Right:

					return new Vector2(0f - (1f / m_IconSize - 1f) / 2f, 0.5f);
				case ButtonData.IconPlacement.Top:

					return new Vector2(0.5f, 0f - (1f / m_IconSize - 1f) / 2f);
				case ButtonData.IconPlacement.Bottom:

					return new Vector2(0.5f, 1f + (1f / m_IconSize - 1f) / 2f);
				default:
					return new Vector2(0.5f, 0.5f);
			}
		}

		/// <summary>
		///     Returns the number of pixels per Unity unit based on the icon placement provided along with the width and height
		///     of the texture.
		/// </summary>
		/// <returns> The number of pixels per Unit of Unity, percentage depends on the iconPlacement provided. </returns> 
		private float GetSpritePixelsPerUnitForIconPlacement(IconPlacement iconPlacement, int width,
			int height)
		{
			// Left/Right and Top/Bottom give the icon half the button along that axis. The larger
			// ppu is returned so the sprite fits both limits: 256x256 on a 1x1 button placed Left
			// gives 512, half a unit wide.
			float pixelsWidth = width;
			float pixelsHeight = height;

			if (iconPlacement == IconPlacement.Left || iconPlacement == IconPlacement.Right)
			{
				pixelsWidth = width / m_ButtonDimensions.x * 2.0f;
				pixelsHeight = height / m_ButtonDimensions.y;
			}
			else if (iconPlacement == IconPlacement.Bottom || iconPlacement == IconPlacement.Top)
			{
				pixelsWidth = width / m_ButtonDimensions.x;
				pixelsHeight = height / m_ButtonDimensions.y * 2.0f;
			}
			else if (iconPlacement == IconPlacement.Center)
			{
				pixelsWidth = width / m_ButtonDimensions.x;
				pixelsHeight = height / m_ButtonDimensions.y;
			}

			return Mathf.Max(pixelsWidth, pixelsHeight);
		}

		/// <summary>
		/// Sets the text placement (size and position) according to the provided icon placement.
		/// </summary>
		/// <param name="iconPlacement"></param>
		private void SetTextPlacement(IconPlacement iconPlacement)
		{
			if (m_TextMeshPro == null)
				return;
			RectTransform textRect = m_TextMeshPro.gameObject.GetComponent<RectTransform>();
			if (textRect == null)
				return;

			textRect.localScale =
				new Vector3(1.0f / m_ButtonDimensions.x, 1.0f / m_ButtonDimensions.y, 1.0f);
			// With an icon set, the text shifts 0.25 away from the icon side and takes the other
			// half of the button scaled by m_TextSize.
			if (!string.IsNullOrEmpty(m_ImageAssetGuid) && Guid.Parse(m_ImageAssetGuid) != Guid.Empty)
			{
				switch (iconPlacement)
				{
					case IconPlacement.Center:
						textRect.anchoredPosition = new Vector2(0, 0);
						break;
					case IconPlacement.Left:
						textRect.anchoredPosition = new Vector2(0.25f, 0);
						textRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
							m_ButtonDimensions.x / 2 * m_TextSize);
						textRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
							m_ButtonDimensions.y * m_TextSize);
						break;
					case IconPlacement.Right:
						textRect.anchoredPosition = new Vector2(-0.25f, 0);
						textRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
							m_ButtonDimensions.x / 2 * m_TextSize);
						textRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
							m_ButtonDimensions.y * m_TextSize);
						break;
					case IconPlacement.Top:
						textRect.anchoredPosition = new Vector2(0, -0.25f);
						textRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
							m_ButtonDimensions.x * m_TextSize);
						textRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
							m_ButtonDimensions.y / 2 * m_TextSize);
						break;
					case IconPlacement.Bottom:
						textRect.anchoredPosition = new Vector2(0, 0.25f);
						textRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
							m_ButtonDimensions.x * m_TextSize);
						textRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
							m_ButtonDimensions.y / 2 * m_TextSize);
						break;
				}
			}
			else
			{
				textRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
					m_ButtonDimensions.x * m_TextSize);
				textRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
					m_ButtonDimensions.y * m_TextSize);
				textRect.anchoredPosition = new Vector2(0, 0);
			}
		}

		/// <summary>
		///     Set the visibility of text
		/// </summary>
		private void SetTextVisibility(bool value)
		{
			if (m_TextMeshPro == null)
				return;
			MeshRenderer textRenderer = m_TextMeshPro.gameObject.GetComponent<MeshRenderer>();
			if (textRenderer == null)
				return;

			textRenderer.enabled = value;
		}

		/// <summary>
		/// A helper method to that sets all signal connectors of the button to true for one frame.
		/// </summary>
		private void SetConnectedSignalsToTrueForOneFrame()
		{
			// True now and false one frame later, as a one-frame pulse.
			m_ClickedSignalConnector.SetBool(true, true);

			// Change bool connected signals back to false
			SignalsManager.Instance.StartCoroutineActionAfterOneFrame(() =>
			{
				m_ClickedSignalConnector.SetBool(false, true);
			});
		}

		/// <summary>
		///     Plays the audio clip, if it exists.
		/// </summary>
		private void PlayClickedSound()
		{
			if (m_AudioSource == null || m_AudioAssetGuid == null)
				return;

			if (m_AudioSource.clip == null)
				return;

			// A sound that is still playing is not restarted by rapid clicks.
			if (m_AudioSource.isPlaying)
				return;

			m_AudioSource.volume = m_ClickedSoundVolume;
			m_AudioSource.Play();
		}

		/// <summary>
		/// Removes an icon
		/// </summary>
		private void SetNoIcon()
		{
			// Requires m_IconSpriteRenderer; SetImage checks it before reaching here.
			m_IconSpriteRenderer.sprite = null;
			m_ImageAssetGuid = null;
			m_IconSpriteRenderer.enabled = false;
			SetTextPlacement(IconPlacement.Center);
			SetTextVisibility(true);
		}

		/// <summary>
		///     Clears the reference to the current click sound; the clip on the audio source is kept.
		/// </summary>
		private void SetNoClickedSound()
		{
			m_AudioAssetGuid = null;
		}

		/// <summary>
		///     Removes the model (top) from the button.
		/// </summary>
		private void SetNoModelTop()
		{
			m_ModelTopAssetGuid = null;
			Destroy(m_ModelTop?.gameObject);
			m_ModelTop = null;
			if (m_ModelBottom != null)
				m_ModelBottom.gameObject.SetActive(false);
		}

		/// <summary>
		///     Removes the model (bottom) from the button.
		/// </summary>
		private void SetNoModelBottom()
		{
			m_ModelBottomAssetGuid = null;
			Destroy(m_ModelBottom?.gameObject);
			m_ModelBottom = null;
		}

		private void CreateTestSphere()
		{
			GameObject testSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			Collider col = testSphere.GetComponent<Collider>();
			if (col != null)
				col.isTrigger = true;
			testSphere.transform.localScale = 0.005f * Vector3.one;
			Instantiate(testSphere, gameObject.transform.position - 2 * Vector3.forward, Quaternion.identity);
		}

		/// <summary>
		///     Instantiate the model (GameObject) with the renderer and set it as a child of parent.
		/// </summary>
		/// <param name="go"> The GameObject that holds the asset to load, a prefab with the mesh and renderer. </param>
		/// <param name="parent"> The parent transform to set as the new object's parent. </param>
		/// <param name="name"> The name to give the model transform's object. </param>
		/// <returns> The transform of the model orientation object that was instantiated. </returns>
		private Transform InstantiateModel(GameObject go, Transform parent, string name)
		{
			// Counter-scales against the Button so the model keeps its own size: dimensions (2, 1,
			// 0.05) give (0.5, 1, 20).
			GameObject model = Instantiate(go, parent);
			model.name = name;
			model.transform.localPosition = Vector3.zero;
			model.transform.localRotation = Quaternion.identity;
			model.transform.localScale = new Vector3(
				1 / m_ButtonDimensions.x,
				1 / m_ButtonDimensions.y,
				1 / m_ButtonDimensions.z);
			
			return model.transform;
		}

		private Renderer GetRenderer(Transform model, ref string message)
		{
			Renderer[] allRendsInModel = model.gameObject.GetComponentsInChildren<Renderer>();
			// Exactly one renderer is accepted and it must be a MeshRenderer. Anything else
			// returns null with the message set for the caller.
			if (allRendsInModel != null && allRendsInModel.Length == 1 && allRendsInModel[0] is MeshRenderer)
				return allRendsInModel[0];

			message = "Can't use model for button because it doesn't contain exactly one mesh";
			Debug.LogError(message);
			return null;
		}

		private void SetCollider(Renderer rend)
		{
			Collider col = rend.gameObject.GetComponent<Collider>();
			if (col != null)
				Destroy(col);

			m_Collider = null;

			MeshFilter meshFilter = rend.gameObject.GetComponent<MeshFilter>();
			if (meshFilter == null)
				return;
			// MeshFilter.mesh gives this object its own mesh instance.
			Mesh mesh = meshFilter.mesh;
			if (mesh == null)
				return;
			MeshCollider mc = rend.gameObject.AddComponent<MeshCollider>();
			mc.sharedMesh = mesh;
			// Unity requires a convex MeshCollider for a trigger.
			mc.convex = true;
			m_Collider = mc;
			m_Collider.isTrigger = true;
		}

		/// <summary>
		///     Scales the mesh and the collider of the model to a reference object.
		/// </summary>
		/// <param name="model"> The orientation holder (transform) of the model </param>
		/// <param name="renderer"> The renderer attached to the mesh. </param>
		private void ScaleFitModelXY(Transform model, Renderer renderer)
		{
			float factor;

			// The smaller factor wins so the model fits both axes: 2x1 world bounds on a 1x1
			// button give 0.5 and 1, so factor 0.5.
			var xsize = 1.0f / renderer.bounds.size.x;
			xsize *= m_ButtonDimensions.x * transform.localScale.x;

			var ysize = 1.0f / renderer.bounds.size.y;
			ysize *= m_ButtonDimensions.y * transform.localScale.y;

			if (xsize < ysize)
				factor = xsize;
			else
				factor = ysize;

			model.localScale *= factor;
		}

		/// <summary>
		///     Creates a box collider, adds it to the GameObject, and configures it.
		/// </summary>
		/// <param name="go"> The GameObject to add the collider to. </param>
		private void SetBoxCollider(GameObject go)
		{
			BoxCollider bc = go.AddComponent<BoxCollider>();
			// Depth 3 centred at 0.5 spans local z -1..2, reaching in front of the base and past
			// the bottom.
			bc.size = new Vector3(STANDARD_WIDTH, STANDARD_HEIGHT, 3);
			bc.center = new Vector3(0, 0, 0.5f);
			go.layer = INTERACTABLE_LAYER;
			m_Collider = bc;
			m_Collider.isTrigger = true;
		}

		/// <summary>
		///     Aligns the model to the reference transform with the MeshCollider rays.
		/// </summary>
		/// <param name="mc"> The MeshCollider attached to the model. </param>
		/// <param name="model"> The model orientation holder (transform) that is being moved to be aligned. </param>
		/// <param name="reference"> The reference Transform for the model to be aligned to. </param>
		private void AlignModelWithColliderToReference(MeshCollider mc, Transform model, Transform reference)
		{
			// align in x, y directions
			Vector3 pivotTopDistance = reference.position - mc.bounds.center;
			// World distances become local ones by dividing by the dimensions and the parent
			// scale; z is left at 0 here.
			pivotTopDistance = new Vector3(
				pivotTopDistance.x / m_ButtonDimensions.x / transform.localScale.x,
				pivotTopDistance.y / m_ButtonDimensions.y / transform.localScale.y,
				0); // The top holder game object has to be untranslated in the x,y axis!). 
			model.localPosition += pivotTopDistance;

			// start at front if initial position is inside mesh
			float topZPos = mc.bounds.size.z * 2;
			// ClosestPoint returns the point itself when it lies inside the collider. Moving the
			// model forward by twice its depth first keeps the reference outside, so the step back
			// lands the surface on it.
			topZPos = topZPos / m_ButtonDimensions.z / transform.localScale.z;
			model.localPosition += topZPos * Vector3.forward;

			// get the true z position
			Vector3 closestOnMesh = mc.ClosestPoint(reference.position);
			float distToSurface = (reference.position - closestOnMesh).magnitude;
			distToSurface = distToSurface / m_ButtonDimensions.z / transform.localScale.z;
			model.localPosition += distToSurface * Vector3.back;
		}

		/// <summary>
		///     Aligns the model (bottom) to the reference object.
		/// </summary>
		/// <param name="model"> The transform of the model orientation object. </param>
		/// <param name="reference"> The reference transform the model should be aligned to. </param>
		/// <param name="rend"> The mesh renderer of the model. </param>
		private void AlignModelToReference(Transform model, Transform reference, Renderer rend)
		{
			Vector3 pivotTopDistance = reference.position - rend.bounds.center;
			pivotTopDistance = new Vector3(
				pivotTopDistance.x / m_ButtonDimensions.x / transform.localScale.x,
				pivotTopDistance.y / m_ButtonDimensions.y / transform.localScale.y,
				pivotTopDistance.z / m_ButtonDimensions.z / transform.localScale.z);
			model.localPosition += pivotTopDistance;

			// After centring, a shift of half the depth puts the model's near face at the
			// reference.
			float topZPos = rend.bounds.size.z / 2;
			topZPos = topZPos / m_ButtonDimensions.z / transform.localScale.z;
			model.localPosition += topZPos * Vector3.forward;
		}
	}
}
