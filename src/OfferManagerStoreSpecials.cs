/*
 * Keeps a daily set of four store offer slots, fills them from inventory and stat data, and
 * refreshes them once per day window. Init builds or reloads the serialized slots. Callers poll
 * UpdateRollover, and once the window has passed it calls Rollover, which advances the rollover
 * time, reselects items, bumps the persistent refresh-count stat, reseeds and raises the
 * acknowledgement flag. Most selection rules key off that refresh count, so slot contents
 * alternate from day to day. A claim by item id asks the owning OfferManager to save.
 */
using Prime31;
using System;
using UnityEngine;

public class OfferManagerStoreSpecials : MonoBehaviour
{
	#region Serialized
	public class StoreSpecials
	{
		/// <summary>
		/// Values 0–3 double as indexes into slots; TOTAL sizes the array, and NONE shares its
		/// value 4, one past the last index.
		/// </summary>
		public enum SpecialSlotType
		{
			DAILY_SMALL = 0,
			DAILY_SMALL_PAID = 1,
			DAILY_LARGE = 2,
			DAILY_RARE = 3,

			TOTAL = 4,

			NONE = 4
		}

		public int NumSlots { get { return slots.Length; } }

		[SerializeField] private StoreSpecials.SpecialSlot[] slots;
		/// <summary>
		/// Start of the current day window, stored as JavaScript-style epoch milliseconds; the next
		/// rollover is due one day after it.
		/// </summary>
		[SerializeField] private long rolloverTime;
		[SerializeField] private int seed;
		[SerializeField] private bool needsRolloverAck;
		[System.NonSerialized] private OfferManager m_parent;
		/// <summary>
		/// Not serialized, so it is false after a load until Init or SetActive runs; while false,
		/// UpdateRollover does nothing and GetTimeTillRollover reports a full day.
		/// </summary>
		[System.NonSerialized] private bool m_specialsActive;

		/// <summary>
		/// A missing or wrong-sized slot array is rebuilt and rolled over at once, with the window
		/// starting now; otherwise each stored slot is reloaded in place.
		/// </summary>
		internal void Init(OfferManager parent)
		{
			m_parent = parent;
			if (slots == null || slots.Length != (int)SpecialSlotType.TOTAL)
			{
				slots = new SpecialSlot[(int)SpecialSlotType.TOTAL];
				for (int i = 0; i < slots.Length; i++)
				{
					slots[i] = new SpecialSlot();
				}
				Rollover(true);
				needsRolloverAck = true;
			}
			else
			{
				for (int i = 0; i < slots.Length; i++)
				{
					if (slots[i].NotNull())
					{
						slots[i].OnLoad((SpecialSlotType)i);
					}
				}
			}

			// A stored rollover time later than now, for example after the clock moved backwards,
			// is pulled back to now, so the countdown never exceeds one day.
			if (rolloverTime.JsMillisecondsToDateTime() > Game.TimeManager.NowAntiTamper())
			{
				rolloverTime = Game.TimeManager.NowAntiTamper().ToJsMillis();
			}
			m_specialsActive = true;
		}

		internal UnityEngine.SpriteRenderer GetSlotSpriteRenderer(SpecialSlotType slot)
		{
			if ((int)slot < slots.Length)
			{
				SpecialSlot slotData = slots[(int)slot];
				if (slotData.NotNull())
				{
				}
			}
			else
			{
				throw new Exception("GetPrizeSprite invalid slot num");
			}

			return null;
		}

		/// <summary>
		/// Returns true only when a rollover actually ran. Passing false keeps the existing time of
		/// day for the new window.
		/// </summary>
		internal bool UpdateRollover()
		{
			if (m_specialsActive)
			{
				if (GetTimeTillRollover().TotalSeconds < 0d)
				{
					Rollover(false);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Claims every slot that holds this item, whether or not it was already claimed, and saves
		/// only when at least one slot matched.
		/// </summary>
		internal bool ClaimPrizeSlot(string itemId)
		{
			bool claimedAny = false;
			for (int i = 0; i < slots.Length; i++)
			{
				if (slots[i].HasItem() && slots[i].ItemId == itemId)
				{
					slots[i].ClaimSlot();
					claimedAny = true;
				}
			}
			if (claimedAny)
			{
				m_parent.SaveSpecials();
			}
			return claimedAny;
		}

		internal int GetSeed()
		{
			return seed;
		}

		/// <summary>
		/// Goes negative once the window has passed. Example: rolloverTime Monday 08:00 and now
		/// Tuesday 09:00 gives minus one hour, so UpdateRollover triggers.
		/// </summary>
		internal TimeSpan GetTimeTillRollover()
		{
			if (m_specialsActive)
			{
				return Utils.GetDateTimeFromJSMillis(rolloverTime).AddDays(1d) - Game.TimeManager.NowAntiTamper();
			}
			return TimeSpan.FromDays(1d);
		}

		/// <summary>
		/// Resetting starts the window now. Otherwise the window moves forward by whole elapsed
		/// days and keeps its time of day. Example: previous Monday 08:00, now Thursday 10:00,
		/// elapsed 3 days 2 hours, Days is 3, new window Thursday 08:00. Missed days are skipped,
		/// not replayed.
		/// </summary>
		private void SetRolloverTime(bool resetTimeOfDay)
		{
			if (resetTimeOfDay)
			{
				DateTime now = Game.TimeManager.NowAntiTamper();
				rolloverTime = Utils.GetJSMillisFromDateTime(now);
			}
			else
			{
				DateTime previousRollover = Utils.GetDateTimeFromJSMillis(rolloverTime);
				TimeSpan elapsed = Game.TimeManager.NowAntiTamper() - previousRollover;
				int elapsedDays = elapsed.Days;
				DateTime newRollover = previousRollover.AddDays(elapsedDays);
				rolloverTime = Utils.GetJSMillisFromDateTime(newRollover);
			}
		}

		/// <summary>
		/// Selection runs before the stat is incremented, so a refresh count of n picks items using
		/// n and then becomes n+1.
		/// </summary>
		private void Rollover(bool resetRolloverTime)
		{
			SetRolloverTime(resetRolloverTime);
			SelectSpecialOffers();
			Game.Stats.AdjustStat("storeSpecialsRefreshCount", 1f, true);
			seed = (int)DateTime.Now.Ticks;
			needsRolloverAck = true;
		}

		private void SelectSpecialOffers()
		{
			// The count is read once, so every slot in one rollover uses the same value.
			int numRefreshes = (int)Game.Stats.GetStatPersistent("storeSpecialsRefreshCount");
			SelectSlotSmall(numRefreshes);

			string largeItem = SelectSlotLarge(numRefreshes);
			if (largeItem.NotNullOrEmpty())
			{
				slots[(int)SpecialSlotType.DAILY_LARGE].Init(largeItem, SpecialSlotType.DAILY_LARGE);
			}
			else
			{
				slots[(int)SpecialSlotType.DAILY_LARGE].ClearSlot();
			}

			string rareItem = SelectSlotRare(numRefreshes);
			if (rareItem.NotNullOrEmpty())
			{
				slots[(int)SpecialSlotType.DAILY_RARE].Init(rareItem, SpecialSlotType.DAILY_RARE);
			}
			else
			{
				slots[(int)SpecialSlotType.DAILY_RARE].ClearSlot();
			}
		}

		/// <summary>
		/// The paid and free small slots exclude each other. Counts 3, 6, 9 and so on fill the paid
		/// slot; zero is excluded by the greater-than-one check. Other counts fill the free slot.
		/// </summary>
		private void SelectSlotSmall(int numRefreshes)
		{
			string itemId = null;
			if (numRefreshes > 1 && numRefreshes % 3 == 0)
			{
				slots[(int)SpecialSlotType.DAILY_SMALL].ClearSlot();
				itemId = SelectSlotSmallIAP();
				slots[(int)SpecialSlotType.DAILY_SMALL_PAID].Init(itemId, SpecialSlotType.DAILY_SMALL_PAID);
			}
			else
			{
				slots[(int)SpecialSlotType.DAILY_SMALL_PAID].ClearSlot();
				itemId = SelectSlotSmallNormal(numRefreshes);
				slots[(int)SpecialSlotType.DAILY_SMALL].Init(itemId, SpecialSlotType.DAILY_SMALL);
			}
		}

		/// <summary>
		/// Only the large and rare slots are checked, and the outer filter keeps the small cases
		/// from running. An unclaimed offer for an item the player already owns is replaced with a
		/// fresh pick. Nothing is saved here, and the return value reports whether any slot
		/// changed.
		/// </summary>
		public bool CheckSpecialsForRequiredUpdate()
		{
			bool updated = false;
			for (int i = 0; i < slots.Length; i++)
			{
				SpecialSlot slot = slots[i];
				SpecialSlotType slotType = (SpecialSlotType)i;
				int numRefreshes = (int)Game.Stats.GetStatPersistent("storeSpecialsRefreshCount");
				if (slotType == SpecialSlotType.DAILY_LARGE || slotType == SpecialSlotType.DAILY_RARE)
				{
					if (slot.DoesOfferNeedReplacing())
					{
						updated = true;
						switch (slotType)
						{
							case SpecialSlotType.DAILY_SMALL:
							case SpecialSlotType.DAILY_SMALL_PAID:
								Debug.LogError("Shop Validation shouldn't be run on SMALL_SLOT items");
								break;
							case SpecialSlotType.DAILY_LARGE:
								slot.Init(SelectSlotLarge(numRefreshes), slotType);
								break;
							case SpecialSlotType.DAILY_RARE:
								slot.Init(SelectSlotRare(numRefreshes), slotType);
								break;
							default:
								throw new Exception("Unknown SpecialSlotType " + slotType);
						}
					}
				}
			}
			return updated;
		}

		/// <summary>
		/// Tier 0 maps to special 0, tiers 1–2 to special 1, and 3 or higher, or any unlisted
		/// value, to special 3.
		/// </summary>
		private string SelectSlotSmallIAP()
		{
			switch ((int)Game.Stats.GetStatPersistent("highestPurchasedTier"))
			{
				case 0:
					return OfferDefines.COIN_PURCHASE_SPECIAL_0;
				case 1:
				case 2:
					return OfferDefines.COIN_PURCHASE_SPECIAL_1;
				case 3:
				case 4:
					return OfferDefines.COIN_PURCHASE_SPECIAL_3;
				default:
					return OfferDefines.COIN_PURCHASE_SPECIAL_3;
			}
		}

		/// <summary>
		/// Even counts offer revive and odd counts offer super sling; for example, 4 gives revive
		/// and 5 gives super sling.
		/// </summary>
		private string SelectSlotSmallNormal(int numRefreshes)
		{
			if (numRefreshes % 2 == 0)
			{
				return "offerRevive";
			}
			return "offerSuperSling";
		}

		/// <summary>
		/// A hat is offered in three cases: the count is even and some unlocked kong has locked
		/// hats; no accessories remain locked and such a kong exists; or the customize tutorial is
		/// unfinished. Otherwise, if the tutorial is done and accessories remain locked, a random
		/// accessory is offered. The result is an empty string when nothing applies.
		/// </summary>
		private string SelectSlotLarge(int numRefreshes)
		{
			string itemId = string.Empty;
			if (numRefreshes % 2 == 0 && Game.Inventory.GetRandomUnlockedKongWithLockedHats() != null
				|| (Game.CustomCharacters.GetNumLockedAccessories() == 0 && Game.Inventory.GetRandomUnlockedKongWithLockedHats() != null
					|| !Game.Save.FirstTimeEvents.IsTutorialEventRegistered(HintDefines.DONE_CUSTOMIZE)))
			{
				string kongId, hatName, hatId;
				if (Game.Inventory.GetRandomLockedHatForRandomKong(out kongId, out hatName, out hatId))
				{
					// Hat offers are encoded as "hat.<kongId>.<hatId>".
					itemId = "hat." + kongId + "." + hatId;
				}
			}
			else if (Game.Save.FirstTimeEvents.IsTutorialEventRegistered(HintDefines.DONE_CUSTOMIZE) && Game.CustomCharacters.GetNumLockedAccessories() >= 1)
			{
				itemId = Game.CustomCharacters.GetRandomLockedAccessory().Id;
			}
			return itemId;
		}

		/// <summary>
		/// Themes take priority, then rare kongs, then normal kongs. A theme is offered when the
		/// count is divisible by 4 or themes are the only locked category left. A rare kong is
		/// offered when the count is divisible by 3, or when normal kongs or themes are exhausted.
		/// Example: count 12 with themes left picks a theme.
		/// </summary>
		private string SelectSlotRare(int numRefreshes)
		{
			string itemId = string.Empty;
			if (numRefreshes % 4 == 0 && Game.Inventory.HasLockedThemesAvailable()
				|| Game.Inventory.HasLockedThemesAvailable() && !Game.Inventory.HasLockedNormalKongsAvailable() && !Game.Inventory.HasLockedRareKongsAvailable())
			{
				itemId = Game.Inventory.GetRandomLockedTheme().Id;
			}
			else if (numRefreshes % 3 == 0 && Game.Inventory.HasLockedRareKongsAvailable()
				|| Game.Inventory.HasLockedRareKongsAvailable() && (!Game.Inventory.HasLockedNormalKongsAvailable() || !Game.Inventory.HasLockedThemesAvailable()))
			{
				itemId = Game.Inventory.GetRandomLockedRare(false).Id;
			}
			else
			{
				CharacterTemplate character = Game.Inventory.GetRandomLockedNormal();
				if (character.NotNull())
				{
					itemId = character.Id;
				}
			}
			return itemId;
		}

		/// <summary>
		/// Only the first activation restarts the window from now; later calls have no effect.
		/// </summary>
		internal void SetActive()
		{
			if (!m_specialsActive)
			{
				m_specialsActive = true;
				SetRolloverTime(true);
			}
		}

		/// <summary>
		/// Returns null for an index outside the array, such as NONE.
		/// </summary>
		internal SpecialSlot GetSlot(SpecialSlotType slot)
		{
			if (slots.InRange((int)slot))
			{
				return slots[(int)slot];
			}
			return null;
		}

		/// <summary>
		/// Counts slots that hold an item, whether or not the item has been claimed.
		/// </summary>
		internal int GetNumSlotOffers()
		{
			int count = 0;
			if (GetSlot(SpecialSlotType.DAILY_SMALL).HasItem())
			{
				count++;
			}
			if (GetSlot(SpecialSlotType.DAILY_SMALL_PAID).HasItem())
			{
				count++;
			}
			if (GetSlot(SpecialSlotType.DAILY_LARGE).HasItem())
			{
				count++;
			}
			if (GetSlot(SpecialSlotType.DAILY_RARE).HasItem())
			{
				count++;
			}
			return count;
		}

		internal void ClaimPrizeSlot(SpecialSlotType slot)
		{
			if (slots.InRange((int)slot))
			{
				slots[(int)slot].ClaimSlot();
			}
		}

		internal bool IsOfferClaimed(SpecialSlotType slot)
		{
			if (slots.InRange((int)slot))
			{
				return slots[(int)slot].IsClaimed();
			}
			// An out-of-range slot throws here rather than reporting unclaimed.
			throw new Exception("IsOfferClaimed invalid slot " + slot);
		}

		/// <summary>
		/// The flag is set by every rollover and by a fresh Init, stays set across saves, and is
		/// cleared only by AcknowledgeRollover.
		/// </summary>
		internal bool NeedsRolloverAck()
		{
			return needsRolloverAck;
		}

		internal void AcknowledgeRollover()
		{
			needsRolloverAck = false;
		}

		/// <summary>
		/// Restarts the day window from now and, like any rollover, increments the refresh count.
		/// </summary>
		internal void ForceRollover()
		{
			Rollover(true);
		}

		[Serializable]
		public class SpecialSlot
		{
			[SerializeField] private string m_itemId;
			/// <summary>
			/// Defaults to true, so a new empty slot reads as claimed until Init fills it.
			/// </summary>
			[SerializeField] private bool claimed = true;

			public string ItemId { get { return m_itemId; } set { m_itemId = value; } }

			internal void OnLoad(SpecialSlotType slot)
			{
				SetCatalogItem(ItemId, slot,false);
			}

			
			/// <summary>
			/// Any call, even one with an empty id, marks the slot unclaimed.
			/// </summary>
			internal void Init(string itemProductID, SpecialSlotType slot)
			{
				m_itemId = itemProductID;
				claimed = false;
				SetCatalogItem(itemProductID, slot);
				
			}

			private void SetCatalogItem(string itemProductID, SpecialSlotType slot, bool setAsCurrency = false)
			{
				
				m_itemId = itemProductID;
			}

			internal void ClaimSlot()
			{
				claimed = true;
			}

			internal bool IsClaimed()
			{
				return claimed;
			}

			/// <summary>
			/// Flags an unclaimed offer whose item the player already owns, for example one
			/// unlocked elsewhere after the rollover.
			/// </summary>
			internal bool DoesOfferNeedReplacing() 
			{
				if(IsClaimed() == false && HasItem() && Game.Inventory.IsItemOwned(ItemId))
				{
					return true;
				}
				return false;
			}

			internal bool HasItem()
			{
				return ItemId.NotNullOrEmpty();
			}

			/// <summary>
			/// Leaves the claimed flag unchanged.
			/// </summary>
			internal void ClearSlot()
			{
				ItemId = null;
				m_itemId = null;
			}
		}
	}
	#endregion
}
