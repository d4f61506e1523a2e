/*
 * Keeps hit points clamped to 0..MaxHP; each Damage call raises OnDamage, then OnKill whenever HP
 * ends at zero, including on repeat hits.
 */
using System;
using UnityEngine;

public class Target : MonoBehaviour {
	
	private int hp = 1;
	public int MaxHP = 1;
	
	public int HP {
		get { return hp; }
		set { hp = Math.Max(0, Math.Min(MaxHP, value)); }
	}
	
	public delegate void TargetEvent(GameObject source);
	
	public event TargetEvent OnKill;
	public event TargetEvent OnDamage;
	
	public void Damage(int damage, GameObject source) {
		HP -= damage;
		if (OnDamage != null)
			OnDamage(source);
		if (HP <= 0 && OnKill != null)
			OnKill(source);
	}
}
