/*
 * Animates one flying dot in two phases: play scatters it with a tween to a random point near its
 * start, and once that tween ends Update pulls it toward _moveTo with growing steps, snaps it
 * there and hands it to core.modeLinkGame for recycling. Reset clears the flags before reuse, and
 * setColorByTypeInt picks the sprite, the trail tint and any special-block child. Fly is a
 * separate timed path that fades the dot out on its way to _moveTo before recycling it.
 */
using UnityEngine;
using System.Collections;
using System;

public class ParticleDot : MonoBehaviour {
	
	public CoreGameSystem core;
	
	private Vector2 _scale;
	private Vector2 _move;
	private Color _color;
	public Vector2 _scaleTo;
	public Vector2 _moveTo;
	public Color _colorTo;
	public UISprite _sprite;
	public bool _play;
	public bool _die;
	public bool IsPaused;
	public float delay;
	/// <summary>
	/// _lastMovement keeps the last step fraction and _accelerationFactor rises by one per moving
	/// frame, so the steps grow until they reach the cap.
	/// </summary>
	private float _lastMovement;
	private float _accelerationFactor = 1.0f;

	[SerializeField]
	private TrailRenderer _trail;
	
	public void Reset(){
		_play = false;
		_die = false;
		IsPaused = false;
		_lastMovement = 0f;
		_accelerationFactor = 1.0f;
		_sprite = gameObject.GetComponent<UISprite>();
		_sprite.height = _sprite.width = Config.FlyParticleSize;
		if(_trail != null) {
			_trail.sortingLayerName = "UI";
			_trail.sortingOrder = 2;
			_trail.enabled = false;
		}
	}
	
	void Update () {
		if (!_play || _die || IsPaused) {
			return;
		}
		// The chain delay set by play counts down only once homing is allowed, which staggers the
		// dots of one burst.
		delay -= Time.deltaTime;
		if (delay.CompareTo(0.0f) > 0) {
			return;
		}

		
		const float ParticleAcceleration = 0.02f;
		const float ParticleMaxAcceleration = 0.25f;
		// Step fraction is the previous fraction plus 0.02 times the frame counter, capped at
		// 0.25, then multiplied by 60 over the target frame rate; at a target of 60 it runs 0.02,
		// 0.06, 0.12, 0.20, then 0.25, and dx and dy take that share of the remaining gap.
		float moveDelta = Mathf.Min(_lastMovement + ParticleAcceleration * _accelerationFactor, ParticleMaxAcceleration) * (60 / Application.targetFrameRate);
		float dx = (transform.localPosition.x-_moveTo.x)*moveDelta;
		float dy = (transform.localPosition.y-_moveTo.y)*moveDelta;
		_trail.enabled = (dx.CompareTo(0) != 0 || dy.CompareTo(0) != 0);		
		// Since dx is the gap times the fraction, both tests pass once the dot is less than one
		// unit from the target on each axis; it then snaps to the target position, scale and color
		// and is recycled.
		if (Math.Abs(dx)<moveDelta&&Math.Abs(dy)<moveDelta) {
			_die = true;
			transform.localPosition = new Vector3(_moveTo.x, _moveTo.y, 20.0f);
			transform.localScale = new Vector3(_scaleTo.x,_scaleTo.y,1f);
			_sprite.color = _colorTo;
			core.modeLinkGame.RecycleAttackParticle(this);
		}else{
			transform.localPosition = new Vector3(transform.localPosition.x-dx, transform.localPosition.y-dy, 20.0f);
			
			float dscaleX = (transform.localScale.x-_scaleTo.x)*moveDelta;
			float dscaleY = (transform.localScale.y-_scaleTo.y)*moveDelta;
			transform.localScale = new Vector3(transform.localScale.x-dscaleX,transform.localScale.y-dscaleY,1f);
			
			float dr = (_sprite.color.r-_colorTo.r)*moveDelta;
			float dg = (_sprite.color.g-_colorTo.g)*moveDelta;
			float db = (_sprite.color.b-_colorTo.b)*moveDelta;
			// Alpha closes its gap at a quarter of the rate of the color channels.
			float da = (_sprite.color.a-_colorTo.a)*moveDelta*0.25f;
			_sprite.color = new Color(_sprite.color.r-dr, _sprite.color.g-dg, _sprite.color.b-db, _sprite.color.a-da);
		}
		_lastMovement = moveDelta;
		_accelerationFactor += 1.0f;
	}
	
	public void setColor(Color c){
		_sprite.color = c;
	}

	public void setColorByTypeInt(int blockTypeInt) {
		Color32 lineReinforceColor = new Color32(255, 0, 255, 77);

		BlockType blockType = (BlockType)blockTypeInt;
		GameObject s = null;
		// Unknown types share the red look through the default label; the matched special types
		// draw a translucent magenta dot with a quarter-size special-block sprite parented under
		// it at depth 10, so the icon travels with the dot.
		switch (blockType) {
		case BlockType.COLOR_RED:
		default:
			_sprite.spriteName = "particle_red";
			_sprite.color = Color.white;
			_trail.material.SetColor("_TintColor", new Color(1f, 0f, 0f, 0.3f));
			break;
			
		case BlockType.COLOR_BLUE:
			_sprite.spriteName = "particle_blue";
			_sprite.color = Color.white;
			_trail.material.SetColor("_TintColor", new Color(0.2f, 0.9f, 1f, 0.3f));
			break;
			
		case BlockType.COLOR_GREEN:
			_sprite.spriteName = "particle_green";
			_sprite.color = Color.white;
			_trail.material.SetColor("_TintColor", new Color(0.2f, 1f, 0f, 0.3f));
			break;
			
		case BlockType.COLOR_YELLOW:
			_sprite.spriteName = "particle_yellow";
			_sprite.color = Color.white;
			_trail.material.SetColor("_TintColor", new Color(1f, 0.9f, 0f, 0.3f));
			break;
			
		case BlockType.MATCHED_1LINE:
		case BlockType.MATCHED_2LINES:
		case BlockType.MATCHED_3LINES:
		case BlockType.MATCHED_XCROSS:
			_sprite.spriteName = "connecting_dot";
			_sprite.color = lineReinforceColor;
			_trail.material.SetColor("_TintColor", lineReinforceColor);
			s = core.specialBlockObject(blockType, BlockItemGroup.SBG_LINE, false);
			s.transform.SetParent(_sprite.transform);
			s.transform.Reset();
			s.transform.localScale = Vector3.one * 0.25f;
			s.GetComponent<UISprite>().depth = 10;			
			break;
			
		case BlockType.MATCHED_BOMB1:
		case BlockType.MATCHED_BOMB2:
		case BlockType.MATCHED_BOMB3:
			_sprite.spriteName = "connecting_dot";
			_sprite.color = lineReinforceColor;
			_trail.material.SetColor("_TintColor", lineReinforceColor);
			s = core.specialBlockObject(blockType, BlockItemGroup.SBG_BOMB, false);
			s.transform.SetParent(_sprite.transform);
			s.transform.Reset();
			s.transform.localScale = Vector3.one * 0.25f;
			s.GetComponent<UISprite>().depth = 10;		
			break;
			
		case BlockType.MATCHED_THUNDER1:
		case BlockType.MATCHED_THUNDER2:
		case BlockType.MATCHED_THUNDER3:
			_sprite.spriteName = "connecting_dot";
			_sprite.color = lineReinforceColor;
			_trail.material.SetColor("_TintColor", lineReinforceColor);
			s = core.specialBlockObject(blockType, BlockItemGroup.SBG_THUNDER, false);
			s.transform.SetParent(_sprite.transform);
			s.transform.Reset();
			s.transform.localScale = Vector3.one * 0.25f;
			s.GetComponent<UISprite>().depth = 10;
			break;
		}
	}
	
	public void play(){
		_sprite = gameObject.GetComponent<UISprite>();
		float offset = Config.FlyParticleOffset;
		float diffX = UnityEngine.Random.Range(-offset, offset);
		float diffY = UnityEngine.Random.Range(-offset, offset);
		_move = new Vector3(transform.localPosition.x+diffX, transform.localPosition.y+diffY, transform.localPosition.z);
		_scale = transform.localScale;
		_color = _sprite.color;
		// With a fade-in the dot starts invisible, and the move tween waits for the fade as well
		// as FlyParticleDelay.
		if (Config.FlyParticleFadeIn.CompareTo(0.0f)>0) {
			_sprite.alpha = 0.0f;
			TweenAlpha.Begin(gameObject, Config.FlyParticleFadeIn, 1.0f);
		}
		TweenPosition tp = gameObject.GetComponent<TweenPosition>();
		// The callback that lets Update start homing is attached only when the tween is created
		// here; an existing TweenPosition is just retargeted and replayed.
		if (tp==null) {
			tp = CommonMethod.moveTo(gameObject, _move, Config.FlyParticleTime, 0f, UITweener.Style.Once, UITweener.Method.Linear, delegate() {
				_accelerationFactor = 1.0f;
				_lastMovement = 0f;
				_play = true;
			});
			tp.method = UITweener.Method.EaseOut;
		}
		tp.delay = Config.FlyParticleDelay + Config.FlyParticleFadeIn;
		tp.from = this.transform.localPosition;
		tp.to = _move;
		tp.ResetToBeginning();
		tp.PlayForward();
		_trail.time = Config.FlyParticleTail;
		if (Config.FlyParticleChain.CompareTo(0.0f)>0) {
			delay = Config.FlyParticleChain *UnityEngine.Random.value;
		}

		_die = false;
	}
	
	/// <summary>
	/// Fades alpha from 1 to 0 over 0.3 seconds while sliding to _moveTo, then marks the dot dead
	/// so Update stays idle, and recycles it.
	/// </summary>
	public IEnumerator Fly(){
		yield return StartCoroutine(Flying(transform.localPosition, _moveTo, 1f, 0f, 0.3f));
		_play = false;
		_die = true;
		core.modeLinkGame.RecycleAttackParticle(this);
	}
	
	Vector2 GenerateOffset(float radius)
	{
		var angle = UnityEngine.Random.value * 360f;
		var quaternion = Quaternion.AngleAxis (angle, Vector3.forward);
		var dir = quaternion * Vector3.right * UnityEngine.Random.Range(-radius, radius);
		return dir;
	}
	
	IEnumerator Flying(Vector3 pf, Vector3 pt, float af, float at, float dur){
		WaitForEndOfFrame eof = new WaitForEndOfFrame();
		float s =Time.time;
		float e = s + dur;
		
		// Position and alpha follow the elapsed share of dur linearly, applied at each end of
		// frame; the loop ends once Time.time reaches s + dur.
		while (Time.time.CompareTo(e)<0) {
			float t = Mathf.InverseLerp(s, e, Time.time);
			this.transform.localPosition = Vector3.Lerp(pf, pt, t);
			_sprite.alpha = Mathf.Lerp(af, at, t);
			yield return eof;
		}
	}
}
