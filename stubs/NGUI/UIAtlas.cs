// Stands in for NGUI's UIAtlas: a sprite sheet's material and sprite list. An atlas with a
// replacement forwards both to it, as the HD/SHD switch relies on.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	public UIAtlas replacement;

	private Material _material;
	private List<UISpriteData> _sprites = new List<UISpriteData>();

	public Material spriteMaterial
	{
		get
		{
			if (replacement != null) return replacement.spriteMaterial;
			// The sheet's material is a blank placeholder until a texture is put in it.
			if (_material == null) _material = new Material();
			return _material;
		}
		set
		{
			if (replacement != null) replacement.spriteMaterial = value;
			else _material = value;
		}
	}

	public List<UISpriteData> spriteList
	{
		get { return replacement != null ? replacement.spriteList : _sprites; }
		set
		{
			if (replacement != null) replacement.spriteList = value;
			else _sprites = value ?? new List<UISpriteData>();
		}
	}

	public UISpriteData GetSprite(string name)
	{
		return spriteList.Find(s => s.name == name);
	}

	// Tells NGUI to redraw what uses this atlas after its sheet changed; nothing is drawn here.
	public void MarkAsChanged()
	{
	}
}

// One sprite of an atlas: its name and size.
public class UISpriteData
{
	public string name;
	public int width;
	public int height;
}
