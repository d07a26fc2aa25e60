/*
 * Tile asset creatable from the Assets menu; GetTileData keeps the base tile data but always swaps
 * in wheatSprite.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu]
public class WheatTile : Tile
{
    public Sprite wheatSprite;

    public override void RefreshTile(Vector3Int location, ITilemap tilemap)
    {
        base.RefreshTile(location, tilemap);
    }

    public override void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
    {
        base.GetTileData(position, tilemap, ref tileData);
        tileData.sprite = wheatSprite;
    }
}
