/*
 * Moves a character across a tile grid held by PRGameManager, one tile per step, reacting to goal,
 * star, arrow, switch and water blocks. Walk picks the next tile, facing and movement state, then
 * starts StartWalk. StartWalk moves the transform and calls Walk again on arrival, so the
 * character keeps moving until a goal, drowning, giving up or Stop ends the loop. Each frame,
 * Update picks a sprite from the sheet that Start slices, using the state's 12-sprite block, the
 * facing relative to the renderer's rotation, and an animation clock scaled by Speed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BrameVex;

public class PRPlayer : PRSprite {
	[SerializeField]
	private Texture2D texture = null;

	[SerializeField]
	private GameObject shadow = null;

	public enum eDirection {
		BL,
		BR,
		TL,
		TR
	}
	
	/// <summary>
	/// Index within one 12-sprite block: direction times three plus frame 0–2.
	/// </summary>
	private enum eSprite {
		BL_0,
		BL_1,
		BL_2,
		BR_0,
		BR_1,
		BR_2,
		TL_0,
		TL_1,
		TL_2,
		TR_0,
		TR_1,
		TR_2
	}

	/// <summary>
	/// Each value is the offset of that state's 12-sprite block in Sprites, so the final index is
	/// state offset plus direction base plus frame.
	/// </summary>
	private enum eState {
		IDLE = 0,
		WALK = 12,
		JUMP = 24,
		SWIM = 36,
		CLEAR = 48,
		DROWN = 60,
		NONE = 72,
		GIVE_UP = 84,
		GIVE_UP_SWIM = 96
	}

	private eDirection Direction = eDirection.BL;
	private eState State = eState.IDLE;
	private List<Sprite> Sprites = new List<Sprite>(); 
	private float Speed = 1.0f;
	/// <summary>
	/// Animation clock in seconds, scaled by Speed; SetState resets it only when the state actually
	/// changes.
	/// </summary>
	private float AnimeCount = 0;

	/// <summary>
	/// Tile where the last blocked turn happened; if the next turn also happens there, the
	/// character gives up. A successful step resets it to zero.
	/// </summary>
	private Vector3 prePosition = Vector3.zero;

	private bool IsSwim = false;
	/// <summary>
	/// Ping-pong frame order for looping animations, one entry per quarter second.
	/// </summary>
	private int[] AnimeTable = { 0, 1, 2, 1 };
	/// <summary>
	/// Clear animation frames, one per 0.1 s, giving 1.7 s before the looping clear pose starts.
	/// </summary>
	private int[] AnimeTableClear = { 0, 1, 2, 3, 4, 5, 6, 7, 0, 1, 2, 3, 4, 5, 6, 7, 8 };
	private const int width = 32;
	private const int height = 64;
	
	void Start() {
		Sprites.Clear();
		// Cells are read row by row from the top-left. Unity's texture origin is bottom-left, so
		// the row index is flipped. With xNum 4, i = 5 is column 1 of the second row from the top.
		int xNum = texture.width / width;
		int yNum = texture.height / height;
		for (int i = 0; i < xNum * yNum; i++) {
			Sprite sprite = Sprite.Create( 
 	                texture, 
 	                new Rect( 
                            i % xNum * width, 
                            (yNum - i / xNum - 1) * height, 
 	                    width, 
 	                    height), 
 	                new Vector2( 
 	                    0.5f, 
 	                    0.5f), 
 	                25
        	);
			Sprites.Add(sprite);
		}
	}

	void Update() {
		eSprite sprite;
		// Facing on screen depends on both the renderer's yaw and the grid direction. At yaw 0, BR
		// gives 135 and picks BR_0. At yaw 90, BL gives 135 and also shows BR_0.
		float direction = renderer.transform.rotation.eulerAngles.y;

		switch (Direction) {
		case eDirection.BL:
		default:
			direction += 45.0f;
			break;
		case eDirection.BR:
			direction += 135.0f;
			break;
		case eDirection.TL:
			direction += 315.0f;
			break;
		case eDirection.TR:
			direction += 225.0f;
			break;
		}
		// Yaw is in [0, 360) and the added angle is at most 315, so after the modulo the value is
		// back in [0, 360).
		direction %= 360;

		if (direction >= 0 && direction < 90) {
			sprite = eSprite.BL_0;
		} else if (direction < 180) {
			sprite = eSprite.BR_0;
		} else if (direction < 270) {
			sprite = eSprite.TR_0;
		} else {
			sprite = eSprite.TL_0;
		}

		switch (State) {
		case eState.IDLE:
		case eState.WALK:
		case eState.GIVE_UP:
		case eState.GIVE_UP_SWIM:
		default:
			// (AnimeCount % 1) / 0.25 gives 0–3, which the table maps to frames 0, 1, 2, 1.
			sprite += AnimeTable[(int)((AnimeCount % 1.0f) / 0.25f)];
			break;
		case eState.JUMP:
		case eState.SWIM:
			// Cycles frames 0, 1, 2 every 0.75 s.
			sprite += (int)((AnimeCount % 0.75f) / 0.25f);
			break;
		case eState.CLEAR:
			if (AnimeCount / 0.1f < AnimeTableClear.Length) {
				// Replaces the direction base with an absolute frame, so the clear animation
				// ignores facing.
				sprite = (eSprite)AnimeTableClear[(int)(AnimeCount / 0.1f)];
			} else {
				sprite = eSprite.BL_0 + AnimeTable[(int)((AnimeCount % 1.0f) / 0.25f)] + 9;
			}
			break;
		case eState.DROWN:
			// After 0.3 s, adding 12 moves to the next block. For BL this gives 0 + 12 + 60 = 72.
			sprite += (AnimeCount / 0.1f) < 3 ? (int)(AnimeCount / 0.1f) : 12;
			break;
		}

		sprite += (int)State;

		renderer.sprite = Sprites[(int)sprite];

		// Advanced after drawing, so the first frame of a new state shows frame 0.
		AnimeCount += Time.deltaTime * Speed;
	}

	public void Walk() {
		Vector3 position = positionInStage;
		bool jumping = false;
		
		// A goal returns without starting a new step, which ends the walk loop.
		switch (PRGameManager.Instance.GetBlockId(position)) {
		case PRGameManager.eBlockId.GOAL:
			SetState(eState.CLEAR);
			PRGameManager.Instance.OnClear(position);
			return;
		case PRGameManager.eBlockId.STAR:
			PRGameManager.Instance.OnStar(position);
			break;
		}

		// Arrows and switches are read from the block under the character's feet (z − 1).
		switch (PRGameManager.Instance.GetBlockId(position.x, position.y, position.z- 1.0f)) {
		case PRGameManager.eBlockId.RED_ARROW_BL:
		case PRGameManager.eBlockId.YELLOW_ARROW_BL:
		case PRGameManager.eBlockId.ARROW_BL:
			SetDirection(eDirection.BL);
			break;
		case PRGameManager.eBlockId.RED_ARROW_BR:
		case PRGameManager.eBlockId.YELLOW_ARROW_BR:
		case PRGameManager.eBlockId.ARROW_BR:
			SetDirection(eDirection.BR);
			break;
		case PRGameManager.eBlockId.RED_ARROW_TL:
		case PRGameManager.eBlockId.YELLOW_ARROW_TL:
		case PRGameManager.eBlockId.ARROW_TL:
			SetDirection(eDirection.TL);
			break;
		case PRGameManager.eBlockId.RED_ARROW_TR:
		case PRGameManager.eBlockId.YELLOW_ARROW_TR:
		case PRGameManager.eBlockId.ARROW_TR:
			SetDirection(eDirection.TR);
			break;
		case PRGameManager.eBlockId.RED_SWITCH_OFF:
			PRGameManager.Instance.OnRedSwitch(new Vector3(position.x, position.y, position.z - 1));
			break;
		case PRGameManager.eBlockId.YELLOW_SWITCH_OFF:
			PRGameManager.Instance.OnYellowSwitch(new Vector3(position.x, position.y, position.z - 1));
			break;
		case PRGameManager.eBlockId.WATER_UP_SWITCH_OFF:
			PRGameManager.Instance.OnWataerUpSwitch(new Vector3(position.x, position.y, position.z - 1));
			break;
		case PRGameManager.eBlockId.WATER_DOWN_SWITCH_OFF:
			PRGameManager.Instance.OnWataerDownSwitch(new Vector3(position.x, position.y, position.z - 1));
			break;
		}

		switch (Direction) {
		case eDirection.BL:
		default:
			position.y--;
			break;
		case eDirection.BR:
			position.x++;
			break;
		case eDirection.TL:
			position.x--;
			break;
		case eDirection.TR:
			position.y++;
			break;
		}

		int height = PRGameManager.Instance.GetHeight(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.y), false);
		int waterHeight = PRGameManager.Instance.GetWaterHeight();

		// Ground under water: the standing height is clamped to waterHeight − 1. Entering water
		// from dry land counts as a jump.
		if (height < waterHeight - 1) {
			// 入水
			height = waterHeight - 2;

			if (!IsSwim && State != eState.SWIM) {
				jumping = true;
			}

			// The previous step was a jump into water. If the liquid is not WATER, the character
			// drowns and the loop ends.
			if (State == eState.JUMP && IsSwim) {
				if (PRGameManager.Instance.GetWatarType() == PRGameManager.eWaterType.WATER) {
					PRGameManager.Instance.OnWater(positionInStage);
					SoundManager.Instance.PlaySE(SoundManager.eSE.LANDING);
				} else {
					SetState(eState.DROWN);
					shadow.SetActive(false);
					SoundManager.Instance.PlaySE(SoundManager.eSE.MAGMA);
					return;
				}
			}

			IsSwim = true;
		} else if (IsSwim){
			jumping = true;
			// Leaving water is a jump one level up. This z is used only by the movability test
			// below; later it is overwritten with height + 1.
			position.z = positionInStage.z + 1;
			IsSwim = false;
			
			if (State == eState.JUMP) {
				if (PRGameManager.Instance.GetWatarType() == PRGameManager.eWaterType.WATER) {
					PRGameManager.Instance.OnWater(positionInStage);
					SoundManager.Instance.PlaySE(SoundManager.eSE.LANDING);
				} else {
					SetState(eState.DROWN);
					shadow.SetActive(false);
					SoundManager.Instance.PlaySE(SoundManager.eSE.MAGMA);
					return;
				}
			}
		}

		// The step is blocked only if both the target cell and the cell above it are not movable.
		// This lets the character climb one level.
		if (!PRGameManager.Instance.IsMovable(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.y), Mathf.RoundToInt(position.z))
		    && !PRGameManager.Instance.IsMovable(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.y), Mathf.RoundToInt(position.z) + 1)) {

			switch (Direction) {
			case eDirection.BL:
			default:
				Direction = eDirection.TR;
				break;
			case eDirection.BR:
				Direction = eDirection.TL;
				break;
			case eDirection.TL:
				Direction = eDirection.BR;
				break;
			case eDirection.TR:
				Direction = eDirection.BL;
				break;
			}

			// Blocked in both directions from the same tile: the character stops with a give-up
			// pose, and no new step is started.
			if (positionInStage == prePosition) {
				if (PRGameManager.Instance.GetWaterHeight() > positionInStage.z) {
					State = eState.GIVE_UP_SWIM;
				} else {
					State = eState.GIVE_UP;
				}
			} else {
				IsSwim = false;
				prePosition = positionInStage;
				// Retries at once in the reversed direction, within the same call.
				Walk();
			}
			return;
		}
			
		position.z = height + 1;

		float duration = 1.0f;

		// Dropping two or more levels is a jump whose duration grows with the fall. A 4-level drop
		// gives 0.75 + 4 × 0.025 = 0.85 s.
		if (Mathf.RoundToInt(positionInStage.z - position.z) >= 2 || jumping) {
			SetState(eState.JUMP);
			SoundManager.Instance.PlaySE(SoundManager.eSE.JUMP);
			duration = 0.75f + (positionInStage.z - position.z) * 0.025f;
		} else if (PRGameManager.Instance.GetWaterHeight() - 1 > height) {
			if (PRGameManager.Instance.GetWatarType() == PRGameManager.eWaterType.WATER) {
				SetState(eState.SWIM);
				duration = 1.5f;
			} else {
				SetState(eState.DROWN);
				duration = 1.5f;
				shadow.SetActive(false);
				return;
			}
		} else {
			SetState (eState.WALK);
			duration = 1.0f;
		}


		positionInStage = position;
		prePosition = Vector3.zero;

		StartCoroutine(StartWalk(duration, PRGameManager.Instance.GetPosition(position)));
	}

	/// <summary>
	/// t advances by deltaTime × Speed / duration, so speed-up shortens the move. A zero duration
	/// snaps to the target. Jumps follow a Bezier curve through a midpoint raised 2 units.
	/// </summary>
	private IEnumerator StartWalk(float duration, Vector3 toPos) {
		Vector3 fromPos = transform.localPosition;
		Vector3 midPos = Vector3.zero;
		if (State == eState.JUMP) {
			midPos = (fromPos + toPos) / 2.0f;
			midPos.y += 2.0f;
		}

		bool isContinue = true;
		float t = 0;
		do {
			if (duration > 0) {
				t += Time.deltaTime * Speed / duration;
			} else {
				t = 1;
			}
			if (t >= 1) {
				t = 1;
				isContinue = false;
			}
			switch (State) {
			case eState.WALK:
			case eState.SWIM:
			default:
				transform.localPosition = (toPos - fromPos) * t + fromPos;
				break;
			case eState.JUMP:
				transform.localPosition = Utility.GetBezier(fromPos, midPos, toPos, t);
				break;
			}

			yield return null;
		} while (isContinue);

		// Chains the next step; this keeps the character walking continuously.
		Walk();
	}

	public void Stop() {
		// Stops any running StartWalk before it can call Walk again.
		StopAllCoroutines();
	}

	private void SetState(eState state) {
		if (State != state) {
			AnimeCount = 0;
			State = state;
		}
	}

	public void SetSpeed(bool speedUp) {
		Speed = speedUp ? 4.0f : 1.0f;
	}

	public void SetDirection(eDirection direction) {
		Direction = direction;
	}

	public eDirection GetDirection() {
		return Direction;
	}

	/// <summary>
	/// Rotates the facing through the cycle BL → TL → TR → BR → BL.
	/// </summary>
	public void Turn() {
		switch (Direction) {
		case eDirection.BL:
		default:
			Direction = eDirection.TL;
			break;
		case eDirection.BR:
			Direction = eDirection.BL;
			break;
		case eDirection.TL:
			Direction = eDirection.TR;
			break;
		case eDirection.TR:
			Direction = eDirection.BR;
			break;
		}
	}

	public void ClearSprites() {
		Sprites.Clear();
	}

	/// <summary>
	/// Builds the sprites lazily if ClearSprites emptied them. Returns the middle idle frame for 0,
	/// 90, 180 and 270/−90; any other angle falls back to BL.
	/// </summary>
	public Sprite GetSprite(int direction) {
		if (Sprites.Count == 0) {
			Start ();
		}
		switch (direction) {
		case  0:
		default:
			return Sprites[(int)eSprite.BL_1];
		case 90:
			return Sprites[(int)eSprite.TL_1];
		case 180:
			return Sprites[(int)eSprite.TR_1];
		case 270:
		case -90:
			return Sprites[(int)eSprite.BR_1];
		}
	}
}
