/*
 * Draws a random special block type from a candidate list; the two level helpers use the table
 * given to the constructor.
 */
using UnityEngine;


public class CoreGameDrawHelper
{
	
    private RandomTable _rTable;   
    
    public CoreGameDrawHelper(RandomTable randClass)
	{
		_rTable = randClass;
	}
	
	
	public BlockType DrawSpecialBlock(RandomTable RTable ,BlockType[] DrawList ,string Key = "" )
	{
		// Stays NONE when the table or list is null or the list is empty.
		BlockType result = BlockType.NONE;
		
		if(RTable != null && DrawList != null && DrawList.Length > 0 )
		{
			result = DrawList[ RTable.Next(DrawList.Length , Key ) ];
		}
		
		return result;
	}
	
	public BlockType DrawLv1SpecialBlock()
	{
		return DrawSpecialBlock( _rTable , Block.Lv1SpecialBlocks , RandomTable.RT_KEY_PUSHBLOCK ); 		
	}
	
	public BlockType DrawLv2SpecialBlock()
	{
		return DrawSpecialBlock( _rTable , Block.Lv2SpecialBlocks );
	}	
}
