/*
 * Fills a card pack panel. For each card, the matching image slot gets a sprite chosen by card
 * type, and by skill for birds. The matching corner slot gets a sprite chosen by rarity. Sprites
 * go into overrideSprite, so the images keep their base sprites. Disabling the panel calls Clear,
 * which resets hasReward and stops coroutines.
 */
using DriftwoodIsland.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using OblaVan;

namespace DriftwoodIsland {

	public class CardPackAnimation : BasicView {
		[SerializeField] Image[] images;
		[SerializeField] Image[] corners;

		[SerializeField] Sprite spriteEpic;
		[SerializeField] Sprite spriteRare;
		[SerializeField] Sprite spriteCommon;
		[SerializeField] Sprite spriteWoodpecker;
		[SerializeField] Sprite spriteRooster;
		[SerializeField] Sprite spriteKiwi;
		[SerializeField] Sprite spritePigeon;
		[SerializeField] Sprite spriteEssence;

		bool hasReward;

		Sprite[] sprites;
		Sprite[] spritesCorner;

		protected override void Awake() {
			hasReward = false;

			sprites = new Sprite[] { spriteWoodpecker, spriteRooster, spriteKiwi, spritePigeon, spriteEssence };
			spritesCorner = new Sprite[] { spriteEpic, spriteRare, spriteRare, spriteRare, spriteCommon, spriteCommon, spriteCommon, spriteCommon, spriteCommon, spriteCommon };
		}

		public void SetReward(List<CardInfo> cardPack) {
			hasReward = true;
			StopAllCoroutines();

			// images and corners must each hold at least cardPack.Count entries, or the indexing
			// throws IndexOutOfRangeException.
			for (int i = 0; i < cardPack.Count; i++) {
				var cardInfo = cardPack[i];

				var image = images[i];
				var corner = corners[i];

				// A card type or bird skill not listed here keeps whatever override sprite the
				// slot already had.
				switch (cardInfo.cardType) {
					case CardType.Bird:
						switch (cardInfo.birdType) {
							case SkillType.FIGHT:
								image.overrideSprite = spritePigeon;
								break;
							case SkillType.FORAGE:
								image.overrideSprite = spriteKiwi;
								break;
							case SkillType.EXPLORE:
								image.overrideSprite = spriteWoodpecker;
								break;
							case SkillType.BUILD:
								image.overrideSprite = spriteRooster;
								break;
						}
						break;

					case CardType.Essence:
						image.overrideSprite = spriteEssence;
						break;
				}
				// A rarity not listed here likewise leaves the corner's earlier override sprite
				// unchanged.
				switch (cardInfo.rarityType) {
					case RarityType.RARITY_COMMON:
						corner.overrideSprite = spriteCommon;
						break;
					case RarityType.RARITY_RARE:
						corner.overrideSprite = spriteRare;
						break;
					case RarityType.RARITY_EPIC:
						corner.overrideSprite = spriteEpic;
						break;
				}
			}
		}

		protected override void OnEnable() {
		}

		/// <summary>
		/// Deactivating the panel, as the card pack dialog does on show and on hide, resets it
		/// through Clear.
		/// </summary>
		protected override void OnDisable() {
			Clear();
		}

		public override void Clear() {
			base.Clear();

			hasReward = false;
			StopAllCoroutines();
		}
	}
}
