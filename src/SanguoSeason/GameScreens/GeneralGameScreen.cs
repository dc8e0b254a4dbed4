/*
 * Holds the editing state for the custom-general screen, sets the screen up and commits a
 * general's edits. The constructor picks the title by product, makes sure the merged general list
 * exists, and splits enabled battles into owned and not owned. AddSystemGen and ChangeGeneral set
 * currentGen and currentGenData, clone them into preGen and preGenData, then call InitValue. The
 * back-press handler later compares the edited general with those snapshots to decide whether the
 * local summary must be saved.
 */
namespace SanguoSeason.GameScreens {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using SanguoSeason.GameManager;
	using SanguoSeason.GameObjects;
	using SanguoSeason.GamePanels;
	using SanguoSeason.GamePanels.ContentPanels;
	using SanguoSeason.Tools;
	using SeasonContracts;

	partial class GeneralGameScreen : MenuBaseScreen {
		PageStatus pageStatus;

		#region Custom Gen
		ButtonTexture btSystemGeneral;
		ButtonTexture btManualGeneral;
		ButtonTexture btDel;
		ButtonTexture btAdd;
		ButtonTexture btAvatar;
		ButtonTexture btMale;
		ButtonTexture btFemale;
		ButtonTexture btBasic;
		ButtonTexture btWeapon;
		ButtonTexture btDesc;
		ButtonTexture btGenerals;
		ButtonTexture btAvatarDel;
		TextBox tbXing;
		TextBox tbMing;
		TextBox tbZi;
		TextBox tbSearch;
		ButtonTexture btSearch;
		TextBox tbBirth;
		TextBox tbShow;
		TextBox tbEnd;
		ButtonTexture tbFather;
		ButtonTexture tbMother;
		ButtonTexture tbWife;
		ButtonTexture tbBrothers;
		ButtonTexture tbCity;
		int nowNumber;
		NumericSetTexture nstNumber;
		Vector2 posXing, backPos;
		private int BirthMin = 100;
		private int BirthMax = 300;
		private int ShowMin = 184;
		private int ShowMax = 300;
		private int EndMin = 184;
		private int EndMax = 300;
		Vector2 Position;
		GameObjects.GameData.General currentGen, preGen;
		GameObjects.GameDataExpand.GeneralData currentGenData, preGenData;

		ButtonTexture btMatch;
		ButtonTexture btForce;
		ButtonTexture btIntellect;
		ButtonTexture btPolitics;
		ButtonTexture btHealth;
		ButtonTexture btFealty;
		ButtonTexture btSoldierMorale;
		ButtonTexture btCredit;
		ButtonTexture btSoldierNumber;
		ButtonTexture btLead;
		ButtonTexture btCharm;
		ButtonTexture btSpear;
		ButtonTexture btHalberd;
		ButtonTexture btCrossbow;
		ButtonTexture btCavalry;
		ButtonTexture btWater;
		ButtonTexture btEnginery;
		ButtonTexture btSkill;
		private const int MaxPoints = 560;
		/// <summary>
		/// Points still free to spend, worked as MaxPoints minus the five attributes and Credit.
		/// For example 90+80+70+85+75 with Credit 60 sums to 460, leaving 100. It is 0 when no
		/// general is loaded and goes negative once the sum passes 560.
		/// </summary>
		private int RestPoints {
			get {
				if (currentGen == null || currentGenData == null) {
					return 0;
				}
				return MaxPoints - currentGen.Force - currentGen.Intellect - currentGen.Politics - currentGen.Lead - currentGen.Charm - currentGenData.Credit;
			}
		}
		string genDesc = "";
		float tranAlpha;

		TextBox tbDesc;
		ButtonTexture btUp;
		ButtonTexture btDown;
		//相貌
		ButtonTexture btAvatarsSystem;
		ButtonTexture btAvatarsUpload;
		List<ButtonTexture> btAvatarsList = new List<ButtonTexture>();
		List<ButtonTexture> btAvatarsPaged = new List<ButtonTexture>();
		List<ButtonTexture> btChecksList;
		List<ButtonTexture> btChecksListPaged {
			get {
				// Recomputed on every read, in pages of 6 keyed by pageid; count and page are
				// written back through ref.
				return GenericTools.GetPageList(btChecksList, pageid.ToString(), 6, ref count, ref page);
			}
		}
		List<ButtonTexture> btAvatarDelList;
		List<ButtonTexture> btAvatarDelListPaged {
			get {
				// Keeps the AvatarPlus entry plus avatars of the selected gender. System avatars
				// match on an ID starting with M or F, uploaded ones on an ID containing -M- or
				// -F-. A null list becomes empty before paging in tens.
				return GenericTools.GetPageList(CommonTools.NullToEmptyList(CommonTools.NullToEmptyList(btAvatarDelList).Where(ba => 
																																	ba.ID == "AvatarPlus" ||
																																	(btAvatarsSystem.Selected ? ba.ID.StartsWith(btMale.Selected ? "M" : "F") :
																																		ba.ID.Contains(btMale.Selected ? "-M-" : "-F-")))),
													pageid.ToString(), 10, ref count, ref page);
			}
		}

		public ChoosePhotoPanel choosePhoto;

		List<GameObjects.GameData.Battle> ownBattles;
		List<GameObjects.GameData.Battle> notOwnBattles;

		public CloudSyncPanel cloudSyncPanel;

		public static GeneralGameScreen Current {
			get {
				// Returns the first GeneralGameScreen held by the screen manager, or null when
				// none is open.
				return CoreGame.Current.ScreenManager.Screens.FirstOrDefault(sc => sc is GeneralGameScreen) as GeneralGameScreen;
			}
		}
		#endregion

		#region 自定武将页面
		/// <summary>
		/// Grade letters ordered from lowest to highest; both arrays hold the same four letters.
		/// </summary>
		string[] DegreesEn = new string[] { "C", "B", "A", "S" };
		string[] DegreesCn = new string[] { "C", "B", "A", "S" };
		List<ButtonTexture> btTreasureList = new List<ButtonTexture>();
		#endregion

		private void RePageAvatars() {
			// Rebuilt under a lock on btAvatarsList; null entries are skipped before the ID tests.
			lock (btAvatarsList) {
				List<ButtonTexture> tempList = null;
				if (btAvatarsSystem.Selected) {
					var gender = (btMale.Selected ? "M" : "F");
					// System avatars here match on gender followed by a dash anywhere in the ID,
					// unlike the StartsWith test used for the delete list.
					tempList = btAvatarsList.Where(ba => ba != null && (ba.ID == "AvatarPlus" || (ba.ID.Contains(gender + "-")))).ToList().NullToEmptyList();
				} else {
					tempList = btAvatarsList.Where(ba => ba != null && (ba.ID == "AvatarPlus" || (ba.ID.Contains(btMale.Selected ? "-M-" : "-F-")))).ToList().NullToEmptyList();
				}

				// Replaces btAvatarsPaged with a page of 10 and updates count and page.
				btAvatarsPaged = GenericTools.GetPageList(tempList, pageid.ToString(), 10, ref count, ref page);
			}
		}

		public GeneralGameScreen(string custom) {
			if (SeasonBase.Product == "CreatorsSeason") {
				seasonTitle = "人物";
				viewTopBottom = false;
			} else {
				viewTopBottom = true;
				seasonTitle = "自定武将";
				ViewReview = true;
				ViewAccount = true;
				ViewCloud = true;
			}
			whiteBoard = "MainMenu\\ChiBiZhiZhan";
			whiteBoardColor = Color.White * .6f;

			// Builds the merged general list on first use so later lookups have data.
			if (GameManager.Session.AllGeneralDataList == null) {
				GameManager.Session.UnionGeneralList();
			}
			GamePay first = null;
			
			// Owned means enabled with no package or a package already bought; first is only an
			// out value for ContainProduct.
			ownBattles = GameManager.Session.GameData.BattleList.Where(ba => ba.Enable && (string.IsNullOrEmpty(ba.Package) || InAppPaymentBase.Current.ContainProduct(ba.Package, ref first))).ToList().NullToEmptyList();
			// Everything enabled that did not land in ownBattles, so the two lists never overlap.
			notOwnBattles = GameManager.Session.GameData.BattleList.Where(ba => ba.Enable && !ownBattles.Contains(ba)).ToList().NullToEmptyList();

			// Back press works by page: Summary saves user data and leaves, SelectSystemGen
			// returns to the custom list, and any other page tries to commit the edit.
			this.OnBackPressParent += (sender, e) => {
				if (pageStatus == PageStatus.Summary) {
					GameManager.Session.SaveGameDataUser();
					ExitScreen();
				} else if (pageStatus == PageStatus.SelectSystemGen) { 
					pageStatus = PageStatus.SelectCustomGen;
					SetUpGeneralExts();
				} else {
					if (btGenerals.Selected) {
						// On the generals tab an open relation picker is closed first, and that
						// press goes no further.
						if (tbFather.Selected || tbMother.Selected || tbWife.Selected || tbCity.Selected) {
							tbFather.Selected = tbMother.Selected = tbWife.Selected = tbCity.Selected = false;
							return;
						}
					}
					// Nothing is committed while the text fields fail validation, so the screen
					// stays on the edit page.
					if (CheckTextsValid()) {
						currentGen.Birth = tbBirth.Text.NullToStringTrim();
						currentGen.Show = tbShow.Text.NullToStringTrim();
						currentGen.End = tbEnd.Text.NullToStringTrim();
						pageStatus = PageStatus.SelectCustomGen;
						SetUpGeneralExts();
						// Only a real change against the snapshots marks the general's summary
						// entry, found by English name, as Update and saves. An unchanged general
						// leaves the summary untouched.
						if ((preGen != null && !currentGen.CheckSame(preGen)) || (preGenData != null && !currentGenData.CheckSame(preGenData))) {
							var preGeneral = GameManager.SummaryManager.LocalSummary.GeneralList.FirstOrDefault(ge=>ge.English == currentGen.English);
							if (preGeneral != null && preGeneral.DataFileLite != null) {
								preGeneral.DataFileLite.Action = "Update";
							}
							GameManager.SummaryManager.SaveLocalSummary();
							GameManager.SummaryManager.InitCloudStatus(false);
						}
					}
				}
			};
		}

		/// <summary>
		/// Copies a stock general into the user's data and re-merges the lists. It then registers a
		/// summary entry with one file named after the English name, one empty binary slot, and
		/// fresh create and refresh times. The entry is saved at once, so the copy exists even if
		/// the user backs out unchanged.
		/// </summary>
		void AddSystemGen (GameObjects.GameData.General gen) {
			if (SeasonBase.Product == "CreatorsSeason") {
				seasonTitle = "人物";
			} else {
				seasonTitle = "编辑武将";
			}
			currentGen = CreateNewGeneral(gen);
			currentGenData = CreateNewGeneralData(currentGen);
			GameManager.Session.GameDataUser.GeneralList.Add(currentGen);
			GameManager.Session.GameDataUser.GeneralDataList.Add(currentGenData);
			GameManager.Session.UnionGeneralList();
			// Snapshots are taken after the copy is stored, so the back handler measures only
			// later edits.
			preGen = currentGen.Clone();
			preGenData = currentGenData.Clone();
			var preGeneral = new GeneralDataLite() {
				English = currentGen.English,
				GeneralName = currentGen.Name,
				Avatar = currentGen.Avatar,
				DataFileLite = new DataFileLite() {
					FileNames = new string[] { currentGen.English },
					BinaryDatas = new string[1],
					CreateTime = DateTime.Now.ToSeasonDateTime(),
					RefreshTime = DateTime.Now.ToSeasonDateTime(),
					ServerTime = ""
				}
			};
			GameManager.SummaryManager.LocalSummary.GeneralList.Add(preGeneral);
			GameManager.SummaryManager.SaveLocalSummary();
			GameManager.SummaryManager.InitCloudStatus(false);
			InitValue();
		}

		/// <summary>
		/// A general picked from the system list is edited: the user's own copy when there is one,
		/// otherwise a new copy of the stock general.
		/// </summary>
		public void ChangeGeneral (GameObjects.GameData.General gen, GameObjects.GameDataExpand.GeneralData genData) {
			ClearEvent ();
			pageStatus = PageStatus.EditCustomGen;
			if (gen == null) {
				// A null gen means the user has no own copy, so the stock general whose English
				// name equals genData.Name is copied instead.
				AddSystemGen (GameManager.Session.GameData.GeneralList.FirstOrDefault (g => g.English == genData.Name));
				return;
			}
			if (SeasonBase.Product == "CreatorsSeason") {
				seasonTitle = "人物";
			} else {
				seasonTitle = "编辑武将";
			}
			currentGen = gen;
			currentGenData = genData;
			// Clones kept for the back-press comparison; currentGen itself is the live user object
			// being edited.
			preGen = currentGen.Clone ();
			preGenData = currentGenData.Clone ();
			InitValue ();
		}
	}
}
