/*
 * Provides an in-game debug panel for a link-match board. Start decides once whether the panel may
 * be used and shows its open button. OnClick_Debug flips isDebug, and Update copies that flag onto
 * the block grid, selection marker, board and command panels every frame. The block buttons store
 * a BlockSelect value, and Update moves the marker onto the matching sprite. Clicking a board cell
 * runs OnClick_Block, which swaps in a new block of the chosen kind. The remaining handlers pass
 * HP, win/lose, kill, end-round and skill commands by SendMessage to the CoreGameSystem on the
 * object named "GameSystem".
 */
using Extension;
using LitJson;
using SimpleJSON;
using SocketIO;
using UnityEngine;

public class RuntimeDebug : MonoBehaviour
{
	/// <summary>
	/// None means nothing is chosen: Update hides the marker and OnClick_Block does nothing. Fire
	/// to Light map to colour blocks, and every later value maps to a special block type.
	/// </summary>
	public enum BlockSelect
	{
		None = 0,
		Fire = 1,
		Water = 2,
		Wood = 3,
		Light = 4,
		Line1 = 5,
		Line2 = 6,
		Line3 = 7,
		Bomb1 = 8,
		Bomb2 = 9,
		Bomb3 = 10,
		Bolt1 = 11,
		Bolt2 = 12,
		Bolt3 = 13,
		Heal1 = 14,
		Heal2 = 15,
		Heal3 = 16, 
	}
	/// <summary>
	/// Only OnClick_Debug writes this. Because Update re-applies it to the panels every frame,
	/// activating those panels from anywhere else is undone on the next frame.
	/// </summary>
	public bool isDebug;
	public BlockSelect blockSelect;
	public GameObject openButton;
	public GameObject BlocksGrid;
	/// <summary>
	/// These sprites serve only as position targets for the selection marker, one per non-None
	/// BlockSelect value.
	/// </summary>
	public UISprite blockFire;
	public UISprite blockWater;
	public UISprite blockWood;
	public UISprite blockLight;

	public UISprite blockLine1;
	public UISprite blockLine2;
	public UISprite blockLine3;

	public UISprite blockBomb1;
	public UISprite blockBomb2;
	public UISprite blockBomb3;

	public UISprite blockBolt1;
	public UISprite blockBolt2;
	public UISprite blockBolt3;

	public UISprite blockHeal1;
	public UISprite blockHeal2;
	public UISprite blockHeal3;

	public GameObject selection;
	public GameObject board;
	public GameObject cmdHP;
	public GameObject cmdSkill;
	public GameObject cmdGod;
	/// <summary>
	/// While the component is disabled Unity skips Update, so the panels are never toggled.
	/// OnClick_Debug also keeps isDebug false in that state.
	/// </summary>
	private void Start()
	{
		// The config flag gives the starting value, and the editor always forces it on.
		this.enabled = Config.RuntimeDebug;
		if (UnityEngine.Application.isEditor)
		{
			this.enabled = true;
		}
		// The OR means quick test mode can only switch the panel on and never off. The open button
		// is only ever activated here, never hidden.
		this.enabled |= MainGameController.RunningGame.quick_test_mode;
		if (this.enabled)
		{
			this.openButton.SetActive(true);
		}
	}
	private void Update()
	{
		this.BlocksGrid.SetActive (this.isDebug);
		this.selection.SetActive (this.isDebug);
		this.board.SetActive (this.isDebug);
		this.cmdHP.SetActive (this.isDebug);
		this.cmdSkill.SetActive (this.isDebug);
		this.cmdGod.SetActive(this.isDebug);
		if (this.isDebug)
		{
			// This runs after the line that ties the marker to isDebug and overrides it. In debug
			// mode the marker therefore shows only when a block is chosen.
			this.selection.SetActive(this.blockSelect != BlockSelect.None);
			switch (this.blockSelect) {
			case BlockSelect.Fire:
				this.selection.transform.position = this.blockFire.transform.position;
				break;
			case BlockSelect.Water:
				this.selection.transform.position = this.blockWater.transform.position;
				break;
			case BlockSelect.Wood:
				this.selection.transform.position = this.blockWood.transform.position;
				break;
			case BlockSelect.Light:
				this.selection.transform.position = this.blockLight.transform.position;
				break;
			case BlockSelect.Line1:
				this.selection.transform.position = this.blockLine1.transform.position;
				break;
			case BlockSelect.Line2:
				this.selection.transform.position = this.blockLine2.transform.position;
				break;
			case BlockSelect.Line3:
				this.selection.transform.position = this.blockLine3.transform.position;
				break;
			case BlockSelect.Bomb1:
				this.selection.transform.position = this.blockBomb1.transform.position;
				break;
			case BlockSelect.Bomb2:
				this.selection.transform.position = this.blockBomb2.transform.position;
				break;
			case BlockSelect.Bomb3:
				this.selection.transform.position = this.blockBomb3.transform.position;
				break;
			case BlockSelect.Bolt1:
				this.selection.transform.position = this.blockBolt1.transform.position;
				break;
			case BlockSelect.Bolt2:
				this.selection.transform.position = this.blockBolt2.transform.position;
				break;
			case BlockSelect.Bolt3:
				this.selection.transform.position = this.blockBolt3.transform.position;
				break;
			case BlockSelect.Heal1:
				this.selection.transform.position = this.blockHeal1.transform.position;
				break;
			case BlockSelect.Heal2:
				this.selection.transform.position = this.blockHeal2.transform.position;
				break;
			case BlockSelect.Heal3:
				this.selection.transform.position = this.blockHeal3.transform.position;
				break;
			}
		}
	}
	/// <summary>
	/// When the component is enabled this toggles: false becomes true and a second click brings it
	/// back to false. When it is disabled the result is always false.
	/// </summary>
	public void OnClick_Debug()
	{
		this.isDebug = (this.enabled && !this.isDebug);
	}
	/// <summary>
	/// Each parameterless OnClick_Block* handler below passes one fixed BlockSelect value to this
	/// setter.
	/// </summary>
	public void OnClick_BlockSelect(BlockSelect select)
	{
		this.blockSelect = select;
	}
	public void OnClick_BlockFire()
	{
		this.OnClick_BlockSelect(BlockSelect.Fire);
	}
	public void OnClick_BlockWater()
	{
		this.OnClick_BlockSelect(BlockSelect.Water);
	}
	public void OnClick_BlockWood()
	{
		this.OnClick_BlockSelect(BlockSelect.Wood);
	}
	public void OnClick_BlockLight()
	{
		this.OnClick_BlockSelect(BlockSelect.Light);
	}
	public void OnClick_BlockLine1()
	{
		this.OnClick_BlockSelect(BlockSelect.Line1);
	}
	public void OnClick_BlockLine2()
	{
		this.OnClick_BlockSelect(BlockSelect.Line2);
	}
	public void OnClick_BlockLine3()
	{
		this.OnClick_BlockSelect(BlockSelect.Line3);
	}
	public void OnClick_BlockBomb1()
	{
		this.OnClick_BlockSelect(BlockSelect.Bomb1);
	}
	public void OnClick_BlockBomb2()
	{
		this.OnClick_BlockSelect(BlockSelect.Bomb2);
	}
	public void OnClick_BlockBomb3()
	{
		this.OnClick_BlockSelect(BlockSelect.Bomb3);
	}
	public void OnClick_BlockBolt1()
	{
		this.OnClick_BlockSelect(BlockSelect.Bolt1);
	}
	public void OnClick_BlockBolt2()
	{
		this.OnClick_BlockSelect(BlockSelect.Bolt2);
	}
	public void OnClick_BlockBolt3()
	{
		this.OnClick_BlockSelect(BlockSelect.Bolt3);
	}
	public void OnClick_BlockHeal1()
	{
		this.OnClick_BlockSelect(BlockSelect.Heal1);
	}
	public void OnClick_BlockHeal2()
	{
		this.OnClick_BlockSelect(BlockSelect.Heal2);
	}
	public void OnClick_BlockHeal3()
	{
		this.OnClick_BlockSelect(BlockSelect.Heal3);
	}
	/// <summary>
	/// The clicked cell's button name encodes its coordinates as two single digits, x then y. For
	/// example, a button named "34" gives sx 3 and sy 4, so the tile at _tiles[3,4] is replaced.
	/// This limits each axis to 0–9.
	/// </summary>
	public void OnClick_Block()
	{
		GameSystem_LinkMatch system = UnityEngine.GameObject.Find("GameSystem").GetComponent<GameSystem_LinkMatch>();
		// UIButton.current is the NGUI button that fired this click. Without it, the system
		// component or a selected block, the click is ignored.
		if (UIButton.current != null && system != null && this.blockSelect != RuntimeDebug.BlockSelect.None)
		{
			string name = UIButton.current.name;
			int sx = int.Parse(name.Substring(0, 1));
			int sy = int.Parse(name.Substring(1, 1));
			Block srcBlock = system._tiles[sx, sy];
			switch (this.blockSelect)
			{
			// Colour cases create a block with pushNewColorBlock, passing the colour number the
			// enum maps to. Special cases create one with pushNewSpecialBlockObjectForType and
			// group SBG_UNKNOWN. Every case then calls replaceWithBlock on the clicked tile with
			// the same arguments.
			case RuntimeDebug.BlockSelect.Fire:
			{
				GameObject go = system.pushNewColorBlock(1, true);
				system.replaceWithBlock(go, srcBlock, false, 0f, false);
				break;
			}
			case RuntimeDebug.BlockSelect.Water:
			{
				GameObject go = system.pushNewColorBlock(2, true);
				system.replaceWithBlock(go, srcBlock, false, 0f, false);
				break;
			}
			case RuntimeDebug.BlockSelect.Wood:
			{
				GameObject go = system.pushNewColorBlock(3, true);
				system.replaceWithBlock(go, srcBlock, false, 0f, false);
				break;
			}
			case RuntimeDebug.BlockSelect.Light:
			{
				GameObject go = system.pushNewColorBlock(4, true);
				system.replaceWithBlock(go, srcBlock, false, 0f, false);
				break;
			}
			case RuntimeDebug.BlockSelect.Line1:
			{
				GameObject go = system.pushNewSpecialBlockObjectForType(BlockType.MATCHED_1LINE, BlockItemGroup.SBG_UNKNOWN, true);
				system.replaceWithBlock(go, srcBlock, false, 0f, false);
				break;
			}
			case RuntimeDebug.BlockSelect.Line2:
			{
				GameObject go = system.pushNewSpecialBlockObjectForType(BlockType.MATCHED_2LINES, BlockItemGroup.SBG_UNKNOWN, true);
				system.replaceWithBlock(go, srcBlock, false, 0f, false);
				break;
			}
			case RuntimeDebug.BlockSelect.Line3:
			{
				GameObject go = system.pushNewSpecialBlockObjectForType(BlockType.MATCHED_3LINES, BlockItemGroup.SBG_UNKNOWN, true);
				system.replaceWithBlock(go, srcBlock, false, 0f, false);
				break;
			}
			case RuntimeDebug.BlockSelect.Bomb1:
			{
				GameObject go = system.pushNewSpecialBlockObjectForType(BlockType.MATCHED_BOMB1, BlockItemGroup.SBG_UNKNOWN, true);
				system.replaceWithBlock(go, srcBlock, false, 0f, false);
				break;
			}
			case RuntimeDebug.BlockSelect.Bomb2:
			{
				GameObject go = system.pushNewSpecialBlockObjectForType(BlockType.MATCHED_BOMB2, BlockItemGroup.SBG_UNKNOWN, true);
				system.replaceWithBlock(go, srcBlock, false, 0f, false);
				break;
			}
			case RuntimeDebug.BlockSelect.Bomb3:
			{
				GameObject go = system.pushNewSpecialBlockObjectForType(BlockType.MATCHED_BOMB3, BlockItemGroup.SBG_UNKNOWN, true);
				system.replaceWithBlock(go, srcBlock, false, 0f, false);
				break;
			}
			case RuntimeDebug.BlockSelect.Bolt1:
			{
				GameObject go = system.pushNewSpecialBlockObjectForType(BlockType.MATCHED_THUNDER1, BlockItemGroup.SBG_UNKNOWN, true);
				system.replaceWithBlock(go, srcBlock, false, 0f, false);
				break;
			}
			case RuntimeDebug.BlockSelect.Bolt2:
			{
				GameObject go = system.pushNewSpecialBlockObjectForType(BlockType.MATCHED_THUNDER2, BlockItemGroup.SBG_UNKNOWN, true);
				system.replaceWithBlock(go, srcBlock, false, 0f, false);
				break;
			}
			case RuntimeDebug.BlockSelect.Bolt3:
			{
				GameObject go = system.pushNewSpecialBlockObjectForType(BlockType.MATCHED_THUNDER3, BlockItemGroup.SBG_UNKNOWN, true);
				system.replaceWithBlock(go, srcBlock, false, 0f, false);
				break;
			}
			case RuntimeDebug.BlockSelect.Heal1:
			{
				GameObject go = system.pushNewSpecialBlockObjectForType(BlockType.MATCHED_HEAL1, BlockItemGroup.SBG_UNKNOWN, true);
				system.replaceWithBlock(go, srcBlock, false, 0f, false);
				break;
			}
			case RuntimeDebug.BlockSelect.Heal2:
			{
				GameObject go = system.pushNewSpecialBlockObjectForType(BlockType.MATCHED_HEAL2, BlockItemGroup.SBG_UNKNOWN, true);
				system.replaceWithBlock(go, srcBlock, false, 0f, false);
				break;
			}
			case RuntimeDebug.BlockSelect.Heal3:
			{
				GameObject go = system.pushNewSpecialBlockObjectForType(BlockType.MATCHED_HEAL3, BlockItemGroup.SBG_UNKNOWN, true);
				system.replaceWithBlock(go, srcBlock, false, 0f, false);
				break;
			}
			}
			// This runs after every replacement. Starting it on the system object ties the
			// coroutine's lifetime to that object rather than to this panel.
			system.StartCoroutine(system.CheckAnyMove());
		}
	}
	/// <summary>
	/// SendMessage dispatches by method name to the scripts on the GameSystem object, so the string
	/// must match the receiver's method name. The three HP buttons send fractions of 1.0, 0.5 and
	/// 0.01.
	/// </summary>
	public void OnClick_HPMax()
	{
		CoreGameSystem system = GameObject.Find("GameSystem").GetComponent<CoreGameSystem>();
		if (system != null)
		{
			system.SendMessage("OnClick_HP", 1.0f);
		}
	}
	public void OnClick_HPHalf()
	{
		CoreGameSystem system = GameObject.Find("GameSystem").GetComponent<CoreGameSystem>();
		if (system != null)
		{
			system.SendMessage("OnClick_HP", 0.5f);
		}
	}
	public void OnClick_HP1()
	{
		CoreGameSystem system = GameObject.Find("GameSystem").GetComponent<CoreGameSystem>();
		if (system != null)
		{
			system.SendMessage("OnClick_HP", 0.01f);
		}
	}
	/// <summary>
	/// Win and Lose share one message name and differ only in the bool argument, true for Win and
	/// false for Lose.
	/// </summary>
	public void OnClick_Win()
	{
		CoreGameSystem system = GameObject.Find("GameSystem").GetComponent<CoreGameSystem>();
		if (system != null)
		{
			system.SendMessage("OnClick_Win", true);
		}
	}
	public void OnClick_Lose()
	{
		CoreGameSystem system = GameObject.Find ("GameSystem").GetComponent<CoreGameSystem> ();
		if (system != null)
		{
			system.SendMessage ("OnClick_Win", false);
		}
	}
	public void OnClick_KillEnemy()
	{
		CoreGameSystem system = GameObject.Find ("GameSystem").GetComponent<CoreGameSystem> ();
		if (system != null)
		{
			system.SendMessage ("OnClick_KillEnemy", true);
		}
	}
	public void OnClick_EndRound()
	{
		CoreGameSystem system = GameObject.Find("GameSystem").GetComponent<CoreGameSystem>();
		if (system != null)
		{
			system.SendMessage("OnClick_EndRound", true);
		}
	}
	/// <summary>
	/// idx is zero-based: the Skill1 to Skill5 wrappers pass 0 to 4. If no GameSystem object
	/// exists, the object named "This is a Demo scene" is used instead.
	/// </summary>
	public void OnClick_SkillDec(int idx)
	{
		GameObject gameObject = GameObject.Find("GameSystem");
		if (gameObject == null)
		{
			gameObject = GameObject.Find("This is a Demo scene");
		}
		CoreGameSystem system = gameObject.GetComponent<CoreGameSystem>();
		if (system != null)
		{
			system.SendMessage("OnClick_SkillDec", idx);
		}
	}
	public void OnClick_Skill1Dec()
	{
		this.OnClick_SkillDec(0);
	}
	public void OnClick_Skill2Dec()
	{
		this.OnClick_SkillDec(1);
	}
	public void OnClick_Skill3Dec()
	{
		this.OnClick_SkillDec(2);
	}
	public void OnClick_Skill4Dec()
	{
		this.OnClick_SkillDec(3);
	}
	public void OnClick_Skill5Dec()
	{
		this.OnClick_SkillDec(4);
	}
	/// <summary>
	/// This sends the message with no argument. OnClick_GodSkill1Dec simply forwards here.
	/// </summary>
	public void OnClick_GodSkillDec()
	{
		CoreGameSystem system = GameObject.Find ("GameSystem").GetComponent<CoreGameSystem> ();
		if (system != null)
		{
			system.SendMessage ("OnClick_GodSkillDec");
		}
	}
	public void OnClick_GodSkill1Dec()
	{
		this.OnClick_GodSkillDec();
	}
}
