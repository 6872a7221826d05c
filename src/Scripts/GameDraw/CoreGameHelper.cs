/*
 * Static helpers with no shared state: the board's block types are packed into Base64-wrapped JSON
 * and unpacked back to text, property IDs are mapped to block type numbers, and game states decide
 * whether pausing or updating is allowed.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO.Compression;
using System.Collections.Generic;

using LitJson;
using UnityEngine;

public class CoreGameHelper
{
    public CoreGameHelper()
    {
    }

    public static string BlocksToJson(Block[,] Tiles)
    {
        List<int> dataOfBlocks = new List<int>();

        if(null != Tiles)
        {
            // Walks rows from the last index down to 0 and columns left to right, skipping empty
            // tiles, so the list holds only present blocks and loses their positions.
            for (int row = ECoreGame.GAME_TILE_ROW - 1; row >= 0 ; row--)
            {
                for (int col = 0; col < ECoreGame.GAME_TILE_COLUMN ; col++)
                {
                    Block block = Tiles[col, row];

                    if (block)
                    {
                        dataOfBlocks.Add(block._type);
                    }
                }
            }
        }

        string jsonstring = JsonMapper.ToJson (dataOfBlocks);

       	byte[] data = System.Text.Encoding.UTF8.GetBytes(jsonstring);
       
       	jsonstring = System.Convert.ToBase64String(data);
       
       	return jsonstring;
    }

    public static string JsonToBlocks(string json, string secret)
    {
    	// Reverses only the Base64 step, returning the JSON array text made by BlocksToJson rather
    	// than blocks.
    	byte[] data = System.Convert.FromBase64String(json);
       
       	return System.Text.Encoding.UTF8.GetString(data);
    }

    public static bool IsClockTowerChaper(string ChapterID)
    {
        return ChapterID == "997" || ChapterID == "998";
    }

    public static int BlockTypeIntFromPropertyId(int ID)
    {
        int result = -1;

        // IDs up to 5, including zero and negatives, pass through unchanged; 7, and 8 or 9, map to
        // fixed type numbers, and every other ID gives -1.
        if (ID <= 5)
        {
            result = ID;
        }
        else if (ID == 7)
        {
            result = 231;
        }
        else if (ID == 8 || ID == 9)
        {
            result = 998;
        }

        return result;
    }

    public static bool CanPauseGame(GameState state)
    {
        bool result = true;

        switch (state)
        {
            case GameState.GAME_ATTACKING:
            case GameState.GAME_DESTROYING_BLOCK:
            case GameState.GAME_WORKING:
                result = false;
                break;

            default:
                break;
        }

        return result;
    }

    public static bool CanUpdate(GameState state)
    {
        bool result = true;

        switch (state)
        {
		case GameState.GAME_ENTRY:
		    result = false;
		    break;
		default:
		    break;
        }	
        return result;
    }
}
