/*
 * Looks up display text by key in one of several per-screen tables and returns it in the player's
 * language. RefreshLocalizedStringLanguae turns the stored "Language" preference into a code of 1
 * (KO), 2 (EN) or 3 (JP) and keeps it in langCode. GetLangCode reads the preference on first use,
 * while that code is still 0. Every table entry holds three strings in KO, EN, JP order, so
 * GetString reads the entry at code minus one, and the public getters differ only in the table
 * they pass to GetString.
 */
using UnityEngine;
using System.Collections.Generic;

public class LocalizedString : MonoBehaviour
{
	/// <summary>
	/// The codes start at 1 so that a 0 left in langCode means the stored language has not been
	/// read yet. A text array is read at code minus one, so KO (1) reads index 0 and JP (3) reads
	/// index 2.
	/// </summary>
	public static class LANG
	{
		public const int KO = 1;
		public const int EN = 2;
		public const int JP = 3;
	}

	/// <summary>
	/// Carries the same numbers as LANG and as the LANGUAGE enum, so casting a code to either enum
	/// keeps the same language.
	/// </summary>
	public enum LANG_CODE { KOREAN = 1, ENGLISH = 2, JAPANESE = 3 }

	/// <summary>
	/// Stays 0 until RefreshLocalizedStringLanguae first runs, then holds 1, 2 or 3. Nothing in
	/// this class sets it back to 0, so later reads of the preference happen only through an
	/// explicit refresh.
	/// </summary>
	private int langCode;

	// { KO, EN, JP }
	static Dictionary<string, string[]> common = new Dictionary<string, string[]>() {
		{ "COMMON_OK", new string[] { "확인", "OK", "OK" } },
		{ "COMMON_CANCEL", new string[] { "취소", "CANCEL", "キャンセル" } },
		{ "COMMON_YES", new string[] { "예", "YES", "はい" } },
		{ "COMMON_NO", new string[] { "아니오", "NO", "いいえ" } },
	};

	/// <summary>
	/// Each table is filled by a collection initializer, which calls Add. A key written twice in
	/// one table throws when the class's static fields are first set up, so a key may appear only
	/// once per table. The same key in two different tables is allowed, since each table is
	/// searched on its own.
	/// </summary>
	static Dictionary<string, string[]> mainScene = new Dictionary<string, string[]>() {
		{ "MAIN_STORY_BUTTON", new string[] { "스토리", "STORY", "ストーリー" } },
		{ "MAIN_DUNGEON_BUTTON", new string[] { "던전", "DUNGEON", "ダンジョン" } },
		{ "MAIN_TIMEATTACK_BUTTON", new string[] { "타임어택", "TIME ATTACK", "タイムアタック" } },
		{ "MAIN_STORY_TITLE", new string[] { "스테이지 선택", "SELECT A STAGE", "ステージ選択" } },
		{ "MAIN_SELECT_STAGE", new string[] { "스테이지를 선택하세요", "Choose a stage", "ステージを選んでください" } },
		{ "MAIN_DIFFICULTY_EASY", new string[] { "쉬움", "EASY", "やさしい" } },
		{ "MAIN_DIFFICULTY_HARD", new string[] { "어려움", "HARD", "むずかしい" } },
		{ "MAIN_DUNGEON_CONTINUE", new string[] { "이어하기", "CONTINUE", "つづきから" } },
		{ "MAIN_DUNGEON_RESTART", new string[] { "새로 시작", "START NEW", "はじめから" } },
		{ "MAIN_DUNGEON_GEMS", new string[] { "보석", "GEMS", "宝石" } },
		{ "MAIN_TIMEATTACK_TRY", new string[] { "도전", "TRY", "挑戦" } },
		{ "MAIN_TIMEATTACK_GOBLINS", new string[] { "고블린을 잡아라", "Catch the goblins", "ゴブリンを捕まえろ" } },
		{ "MAIN_TIMEATTACK_SECRET", new string[] { "시간 안에!", "before time runs out!", "時間内に！" } },
		{ "MAIN_TIMEATTACK_RECENT", new string[] { "최근 점수", "RECENT", "最近のスコア" } },
		{ "MAIN_TIMEATTACK_BEST", new string[] { "최고 점수", "BEST", "ベストスコア" } },
		{ "MAIN_REWARD_AVAILABLE", new string[] { "영상을 보고 200 골드를 받을래?", "Watch a video for 200 gold?", "動画を見て200ゴールドもらう？" } },
		{ "MAIN_REWARD_UNAVAILABLE", new string[] { "지금은 줄 게 없어. 나중에 와!", "Nothing for you now. Come back later!", "今は何もないよ。また後でね！" } },
		{ "MAIN_REWARD_YES", new string[] { "좋아", "YES", "いいよ" } },
		{ "MAIN_REWARD_NO", new string[] { "싫어", "NO", "いやだ" } },
		{ "MAIN_REWARD_TIMEREMAIN_MIN", new string[] { "분", " min", "分" } },
		{ "MAIN_REWARD_TIMEREMAIN_SEC", new string[] { "초", " sec", "秒" } },
		{ "MAIN_EXITPOPUP_MSG", new string[] { "게임을 종료할까요?", "Quit the game?", "ゲームを終了しますか？" } },
		{ "MAIN_EXITPOPUP_YES", new string[] { "종료", "QUIT", "終了" } },
		{ "MAIN_EXITPOPUP_NO", new string[] { "계속", "STAY", "続ける" } },
		{ "MAIN_EXITPOPUP_SPONSOR", new string[] { "후원", "SPONSOR", "スポンサー" } },
		{ "MAIN_VIDEO_ADS_LATE_REWARD", new string[] { "지난번 영상 보상을 받으세요!", "Here is the reward of your last video!", "前回の動画の報酬です！" } },
		{ "MAIN_MODE_DUNGEON_LOCKED", new string[] { "던전은 스토리 2 스테이지를 깨면 열려요.", "The dungeon opens when you clear story stage 2.", "ダンジョンはストーリーのステージ2をクリアすると開きます。" } },
		{ "MAIN_MODE_TIMEATTACK_LOCKED", new string[] { "타임어택은 스토리 2 스테이지를 깨면 열려요.", "Time attack opens when you clear story stage 2.", "タイムアタックはストーリーのステージ2をクリアすると開きます。" } },
	};

	/// <summary>
	/// MENU_SETTINGS_LANGUAGE holds, in each column, the name of that column's own language, so the
	/// button always names the language now in use: "ENGLISH" under EN, the Korean word under KO.
	/// </summary>
	static Dictionary<string, string[]> menuPopUp = new Dictionary<string, string[]>() {
		{ "MENU_SETTINGS_BUTTON", new string[] { "설정", "SETTINGS", "設定" } },
		{ "MENU_SETTINGS_MOVE", new string[] { "이동", "MOVE", "移動" } },
		{ "MENU_SETTINGS_ROUGHLY", new string[] { "거칠게", "ROUGHLY", "荒く" } },
		{ "MENU_SETTINGS_SMOOTHLY", new string[] { "부드럽게", "SMOOTHLY", "なめらかに" } },
		{ "MENU_SETTINGS_REWARDGOBBLER", new string[] { "보상 고불러 보기", "Show the reward gobbler", "ごほうびゴブリナを表示" } },
		{ "MENU_SETTINGS_RESET", new string[] { "초기화", "RESET", "リセット" } },
		{ "MENU_SETTINGS_REVIEW", new string[] { "평가하기", "REVIEW", "レビュー" } },
		{ "MENU_SETTINGS_LANGUAGE", new string[] { "한국어", "ENGLISH", "日本語" } },
		{ "MENU_SETTINGS_CREDITS", new string[] { "만든 사람들", "CREDITS", "クレジット" } },
		{ "MENU_SETTINGS_QUIT", new string[] { "그만하기", "GIVE UP", "あきらめる" } },
		{ "MENU_SETTINGS_SAVEANDQUIT", new string[] { "저장 후 나가기", "SAVE AND QUIT", "セーブして終了" } },
		{ "MENU_MAP_BUTTON", new string[] { "지도", "MAP", "地図" } },
		{ "MENU_MAP_CLEARED", new string[] { "클리어", "CLEARED", "クリア" } },
		{ "MENU_MAP_CURRENT", new string[] { "현재", "CURRENT", "現在" } },
		{ "MENU_MAP_PORTAL", new string[] { "방을 누르면 포탈로 이동해요", "Tap a room to go there by portal", "部屋をタップするとポータルで移動します" } },
		{ "MENU_MAP_PORTAL_NOTNEEDED", new string[] { "시작 방에는 포탈이 필요 없어요.", "No portal is needed for the first room.", "最初の部屋にポータルは要りません。" } },
		{ "MENU_MAP_PORTAL_NOTVISITED", new string[] { "아직 가 본 적 없는 방이에요.", "You have not visited this room yet.", "まだ行ったことのない部屋です。" } },
		{ "MENU_GEMS_BUTTON", new string[] { "보석", "GEMS", "宝石" } },
		{ "MENU_STORY_BUTTON", new string[] { "에피소드", "EPISODES", "エピソード" } },
		{ "MENU_STORY_STORY", new string[] { "스토리", "STORY", "ストーリー" } },
		{ "MENU_STORY_DUNGEON", new string[] { "던전", "DUNGEON", "ダンジョン" } },
		{ "MENU_CLOSE_BUTTON", new string[] { "닫기", "CLOSE", "閉じる" } },
		{ "MENU_RESET_POPUPMSG", new string[] { "모든 기록을 지울까요?", "Delete all your progress?", "すべての記録を消しますか？" } },
	};

	/// <summary>
	/// SHOP_ITEM_CURRENTHAVE_POSTFIX goes after a count. Its English text starts with a space,
	/// giving "3 owned", while the Korean and Japanese ones join the number directly.
	/// MAIN_REWARD_TIMEREMAIN_MIN and _SEC follow the same pattern.
	/// </summary>
	static Dictionary<string, string[]> shopPopUp = new Dictionary<string, string[]>() {
		{ "SHOP_TITLE", new string[] { "상점", "SHOP", "ショップ" } },
		{ "SHOP_ITEM_CURRENTHAVE_POSTFIX", new string[] { "개 보유", " owned", "個所持" } },
		{ "SHOP_ITEM_SCROLL", new string[] { "부활 주문서", "REVIVAL SCROLL", "復活の巻物" } },
		{ "SHOP_ITEM_HAIRBAND", new string[] { "머리띠 (광고 제거, 칼, 목숨 5)", "HAIR BAND (no ads, a sword, 5 lives)", "ヘアバンド（広告なし、剣、ライフ5）" } },
		{ "SHOP_ITEM_PORTAL", new string[] { "포탈", "PORTAL", "ポータル" } },
		{ "SHOP_ITEM_GOLDPACK1", new string[] { "골드 1000", "1000 GOLD", "1000ゴールド" } },
		{ "SHOP_ITEM_GOLDPACK2", new string[] { "골드 5000", "5000 GOLD", "5000ゴールド" } },
		{ "SHOP_NOT_ENOUGH_GOLD", new string[] { "골드가 부족해요.", "Not enough gold.", "ゴールドが足りません。" } },
		{ "SHOP_PURCHASE_SUCCESS", new string[] { "구매했어요!", "Purchased!", "購入しました！" } },
		{ "SHOP_PURCHASE_FAIL", new string[] { "구매하지 못했어요.", "The purchase failed.", "購入できませんでした。" } },
	};

	/// <summary>
	/// STORY_BONUS and STORY_QUEST_NUMBER go before a number. The Korean and English texts end in a
	/// space ("QUEST 3"), and the Japanese ones do not, so the caller appends the number with no
	/// space of its own.
	/// </summary>
	static Dictionary<string, string[]> storyMode = new Dictionary<string, string[]>() {
		{ "STORY_TITLE", new string[] { "스토리", "STORY", "ストーリー" } },
		{ "STORY_BONUS", new string[] { "보너스 ", "BONUS ", "ボーナス" } },
		{ "STORY_BONUS_MSG", new string[] { "보너스 스테이지 클리어! 보상을 받으세요.", "Bonus stage cleared! Take your reward.", "ボーナスステージクリア！報酬をどうぞ。" } },
		{ "STORY_BONUS_MSG_ALREADY", new string[] { "이미 보상을 받은 스테이지예요.", "You already got this stage's reward.", "この報酬はもう受け取りました。" } },
		{ "STORY_CURRENT_MOVES", new string[] { "이동", "MOVES", "移動" } },
		{ "STORY_CURRENT_MOVES_FOR_STAR_PANEL", new string[] { "이동 횟수", "MOVES", "移動回数" } },
		{ "STORY_QUEST_NUMBER", new string[] { "퀘스트 ", "QUEST ", "クエスト" } },
		{ "STORY_STAGECLEAR_QUIT", new string[] { "나가기", "QUIT", "終了" } },
		{ "STORY_STAGECLEAR_RETRY", new string[] { "다시", "RETRY", "もう一度" } },
		{ "STORY_STAGECLEAR_NEXT", new string[] { "다음", "NEXT", "次へ" } },
		{ "STORY_HAIRBAND_PR", new string[] { "머리띠가 있으면 칼로 몬스터를 물리칠 수 있어요!", "With the hair band your sword beats a monster!", "ヘアバンドがあれば剣でモンスターを倒せます！" } },
		{ "STORY_MODE_UNLOCKED", new string[] { "던전과 타임어택이 열렸어요!", "The dungeon and time attack are open!", "ダンジョンとタイムアタックが開きました！" } },
		{ "STORY_TUTORIAL_SWIPE_UP", new string[] { "위로 밀어요", "Swipe up", "上にスワイプ" } },
		{ "STORY_TUTORIAL_SWIPE_DOWN", new string[] { "아래로 밀어요", "Swipe down", "下にスワイプ" } },
		{ "STORY_TUTORIAL_SWIPE_LEFT", new string[] { "왼쪽으로 밀어요", "Swipe left", "左にスワイプ" } },
		{ "STORY_TUTORIAL_SWIPE_RIGHT", new string[] { "오른쪽으로 밀어요", "Swipe right", "右にスワイプ" } },
		{ "STORY_TUTORIAL_HELP_BASIC_MOVE", new string[] { "돈은 돌에 부딪힐 때까지 미끄러져요.", "Don slides until a stone stops him.", "ドンは石にぶつかるまで滑ります。" } },
		{ "STORY_TUTORIAL_HELP_CONNECTED", new string[] { "끝으로 나가면 반대편에서 나와요.", "Leave one edge and you come back at the other.", "端から出ると反対側から出てきます。" } },
		{ "STORY_TUTORIAL_HELP_INFINITE_MOVE", new string[] { "막힌 곳이 없으면 영원히 미끄러져요!", "With nothing to stop him Don slides forever!", "止まる所がないと永遠に滑ります！" } },
		{ "STORY_TUTORIAL_HELP_STOP_ONLY", new string[] { "아이템 위에 멈춰야 주울 수 있어요.", "Stop on an item to pick it up.", "アイテムの上で止まると拾えます。" } },
		{ "STORY_TUTORIAL_HELP_FLAME", new string[] { "불꽃에 닿으면 안 돼요!", "Do not touch the flames!", "炎に触れてはいけません！" } },
		{ "STORY_TUTORIAL_HELP_GOBLIN", new string[] { "고블린은 돈이 멈출 때마다 한 칸씩 다가와요.", "A goblin steps closer each time Don stops.", "ゴブリンはドンが止まるたびに近づきます。" } },
		{ "STORY_TUTORIAL_HELP_DEMON", new string[] { "디먼은 돈과 같은 방향으로 미끄러져요.", "Demons slide the way Don slides.", "デーモンはドンと同じ方向に滑ります。" } },
		{ "STORY_TUTORIAL_HELP_FOREST", new string[] { "숲의 돌은 퀘스트마다 나타나요.", "The forest's stones appear quest by quest.", "森の石はクエストごとに現れます。" } },
		{ "STORY_TUTORIAL_HELP_NICE", new string[] { "잘했어요!", "Nice!", "いいね！" } },
	};

	/// <summary>
	/// DUNGEON_QUEST_NUMBER is likewise a prefix before a floor number ("FLOOR 2").
	/// DUNGEON_MP_POPUP_HELP_L2 to _L4 split one sentence over three separate keys, so changing one
	/// of them may need the other two changed with it to keep each language's sentence whole.
	/// </summary>
	static Dictionary<string, string[]> dungeonMode = new Dictionary<string, string[]>() {
		{ "DUNGEON_TITLE", new string[] { "던전", "DUNGEON", "ダンジョン" } },
		{ "DUNGEON_QUEST_NUMBER", new string[] { "지하 ", "FLOOR ", "地下" } },
		{ "DUNGEON_CLEAR", new string[] { "성공!", "SUCCESS!", "成功！" } },
		{ "DUNGEON_NEED_HELP", new string[] { "도움말", "HELP?", "ヘルプ" } },
		{ "DUNGEON_MP_NEED_HELP", new string[] { "지도 조각", "MAP PIECE?", "地図のかけら" } },
		{ "DUNGEON_POPUP_HELP_L1", new string[] { "던전에 온 걸 환영해!", "Welcome to the dungeon!", "ダンジョンへようこそ！" } },
		{ "DUNGEON_POPUP_HELP_L2", new string[] { "문 위에 멈추면 다음 방으로 가요.", "Stop on a door to enter the next room.", "扉の上で止まると次の部屋へ。" } },
		{ "DUNGEON_POPUP_HELP_L3", new string[] { "몬스터에 부딪히면 칼이나 목숨을 잃어요.", "A monster costs you a sword or a life.", "モンスターに当たると剣かライフを失います。" } },
		{ "DUNGEON_POPUP_HELP_L4", new string[] { "목숨이 없으면 게임 오버.", "With no life left the run is over.", "ライフがなくなるとゲームオーバー。" } },
		{ "DUNGEON_POPUP_HELP_L5", new string[] { "상자에는 선물이 들어 있어요.", "Chests hold gifts.", "宝箱にはプレゼントが入っています。" } },
		{ "DUNGEON_POPUP_HELP_L6", new string[] { "보석 방에서 보석을 찾아요.", "Find the gems in the gem rooms.", "宝石の部屋で宝石を探そう。" } },
		{ "DUNGEON_POPUP_HELP_L7", new string[] { "고불러는 골드로 물건을 팔아요.", "The gobbler sells things for gold.", "ゴブリナはゴールドで品物を売ります。" } },
		{ "DUNGEON_POPUP_HELP_L8", new string[] { "행운을 빌어!", "Good luck!", "幸運を！" } },
		{ "DUNGEON_MP_POPUP_HELP_L1", new string[] { "지도 조각을 샀구나!", "You bought a map piece!", "地図のかけらを買ったね！" } },
		{ "DUNGEON_MP_POPUP_HELP_L2", new string[] { "이 두 방 중 하나의 문이", "A door of one of these two rooms", "この二つの部屋のどちらかの扉が" } },
		{ "DUNGEON_MP_POPUP_HELP_L3", new string[] { "보석 방으로", "leads to the gem room:", "宝石の部屋に" } },
		{ "DUNGEON_MP_POPUP_HELP_L4", new string[] { "이어져요.", "look there.", "つながっています。" } },
		{ "DUNGEON_MP_POPUP_HELP_L5", new string[] { "보석 목록에서 다시 볼 수 있어요.", "The gem list shows it again.", "宝石リストでまた見られます。" } },
		{ "DUNGEON_GOBLER_NAME", new string[] { "고불러", "GOBBLER", "ゴブリナ" } },
		{ "DUNGEON_GOBLER_MSG", new string[] { "어느 주머니를 살래?", "Which pocket will you buy?", "どっちのポケットを買う？" } },
		{ "DUNGEON_GOBLER_LEFTPOCKET", new string[] { "왼쪽 주머니", "LEFT POCKET", "左のポケット" } },
		{ "DUNGEON_GOBLER_RIGHTPOCKET", new string[] { "오른쪽 주머니", "RIGHT POCKET", "右のポケット" } },
		{ "DUNGEON_GOBLER_NOPE", new string[] { "안 사", "NOPE", "いらない" } },
		{ "DUNGEON_GOBLER_BYE", new string[] { "고마워, 또 봐!", "Thanks, see you!", "ありがとう、またね！" } },
		{ "DUNGEON_GOBLER_BYEMAP", new string[] { "지도를 잘 봐!", "Read that map well!", "地図をよく見てね！" } },
		{ "DUNGEON_GOBLER_LIFE", new string[] { "목숨 +1", "+1 LIFE", "ライフ+1" } },
		{ "DUNGEON_GOBLER_SWORD", new string[] { "칼 +1", "+1 SWORD", "剣+1" } },
		{ "DUNGEON_GOBLER_SCROLL", new string[] { "주문서 +1", "+1 SCROLL", "巻物+1" } },
		{ "DUNGEON_GOBLER_PORTAL", new string[] { "포탈 +1", "+1 PORTAL", "ポータル+1" } },
		{ "DUNGEON_GOBLER_MAPPIECE", new string[] { "지도 조각", "A MAP PIECE", "地図のかけら" } },
		{ "DUNGEON_TREASURE_LIFE", new string[] { "목숨을 얻었어요!", "You got a life!", "ライフを手に入れた！" } },
		{ "DUNGEON_TREASURE_SWORD", new string[] { "칼을 얻었어요!", "You got a sword!", "剣を手に入れた！" } },
		{ "DUNGEON_TREASURE_GOLD", new string[] { "골드를 얻었어요!", "You got gold!", "ゴールドを手に入れた！" } },
		{ "DUNGEON_TREASURE_SCROLL", new string[] { "주문서를 얻었어요!", "You got a scroll!", "巻物を手に入れた！" } },
		{ "DUNGEON_TREASURE_PORTAL", new string[] { "포탈을 얻었어요!", "You got a portal!", "ポータルを手に入れた！" } },
		{ "DUNGEON_TROPHY_SUCCESS", new string[] { "보석을 찾았어요!", "You found a gem!", "宝石を見つけた！" } },
		{ "DUNGEON_TROPHY_ALREADY", new string[] { "이미 찾은 보석이에요.", "You found this gem before.", "この宝石はもう見つけています。" } },
		{ "DUNGEON_EPISODE_SUCCESS", new string[] { "새 에피소드를 찾았어요!", "You found a new episode!", "新しいエピソードを見つけた！" } },
		{ "DUNGEON_EPISODE_ALREADY", new string[] { "이미 본 에피소드예요.", "You saw this episode before.", "このエピソードはもう見ました。" } },
	};

	/// <summary>
	/// REVIVAL_MSG_RETRY1 and _RETRY2 go on either side of a quest number. In English they give "Go
	/// on from quest 4?", and the Korean and Japanese pairs wrap the number in the same way with
	/// their own word order.
	/// </summary>
	static Dictionary<string, string[]> revivalPopUp = new Dictionary<string, string[]>() {
		{ "REVIVAL_MSG", new string[] { "부활할까요?", "Come back to life?", "復活しますか？" } },
		{ "REVIVAL_APPLE_MSG", new string[] { "포기하지 마!", "Do not give up!", "あきらめないで！" } },
		{ "REVIVAL_USE_SCROLL", new string[] { "주문서 사용", "Use a scroll", "巻物を使う" } },
		{ "REVIVAL_WATCH_ADS", new string[] { "영상 보기", "Watch a video", "動画を見る" } },
		{ "REVIVAL_TIMEATTACK_SECOND", new string[] { "초", " sec", "秒" } },
		{ "REVIVAL_FREE_MSG", new string[] { "처음이니까 무료!", "Free, this time!", "今回は無料！" } },
		{ "REVIVAL_FREE_BUTTON", new string[] { "무료", "FREE", "無料" } },
		{ "REVIVAL_MSG_RETRY1", new string[] { "퀘스트 ", "Go on from quest ", "クエスト" } },
		{ "REVIVAL_MSG_RETRY2", new string[] { "부터 계속할까요?", "?", "から続けますか？" } },
		{ "REVIVAL_NO_BUTTON_RETRY", new string[] { "처음부터", "FROM THE START", "最初から" } },
		{ "REVIVAL_NO_ADS", new string[] { "지금은 영상이 없어요", "No video right now", "今は動画がありません" } },
		{ "REVIVAL_HAIRBANDPR_STORY", new string[] { "머리띠가 있으면 칼이 생겨요!", "The hair band gives you a sword!", "ヘアバンドで剣が手に入ります！" } },
		{ "REVIVAL_HAIRBANDPR_DUNGEON", new string[] { "머리띠가 있으면 목숨과 칼이 5개!", "The hair band gives 5 lives and 5 swords!", "ヘアバンドでライフと剣が5つ！" } },
		{ "REVIVAL_HAIRBANDPR_TIMEATTACK", new string[] { "머리띠가 있으면 광고가 없어요!", "The hair band removes the ads!", "ヘアバンドで広告がなくなります！" } },
	};

	static Dictionary<string, string[]> episodePopUp = new Dictionary<string, string[]>() {
		{ "EPISODE_NEXT_MSG", new string[] { "다음 에피소드를 볼까요?", "See the next episode?", "次のエピソードを見ますか？" } },
		{ "EPISODE_COMPLETE_MSG", new string[] { "지금까지 찾은 에피소드는 여기까지예요.", "That is every episode you have found so far.", "見つけたエピソードはここまでです。" } },
	};

	static Dictionary<string, string[]> portalPopUp = new Dictionary<string, string[]>() {
		{ "PORTAL_MSG", new string[] { "포탈을 써서 이 방으로 갈까요?", "Use a portal to go to this room?", "ポータルでこの部屋へ行きますか？" } },
		{ "PORTAL_YESGO", new string[] { "가자!", "GO!", "行こう！" } },
	};

	/// <summary>
	/// These are the texts of a rating prompt with three answers: no, later and confirm.
	/// REVIEW_TITLE carries the game's name in each language's own script.
	/// </summary>
	static Dictionary<string, string[]> reviewPopUp = new Dictionary<string, string[]>() {
		{ "REVIEW_TITLE", new string[] { "고동이 재미있나요?", "Enjoying GoDong?", "ゴドンは楽しい？" } },
		{ "REVIEW_MSG", new string[] { "평가를 남겨 주시면 큰 힘이 돼요!", "A review would help us a lot!", "レビューをいただけると励みになります！" } },
		{ "REVIEW_NO", new string[] { "안 할래요", "NO, THANKS", "しない" } },
		{ "REVIEW_LATER", new string[] { "나중에", "LATER", "あとで" } },
		{ "REVIEW_CONFIRM", new string[] { "평가하기", "REVIEW", "レビューする" } },
	};

	/// <summary>
	/// Reads the stored language and sets langCode. Call it after the stored "Language" value
	/// changes, because GetLangCode otherwise keeps the code it read the first time.
	/// </summary>
	public void RefreshLocalizedStringLanguae()
	{
		// "EN" is the fallback when no language is stored, so a first run with no saved preference
		// shows English.
		string lang = SecuredPlayerPrefs.GetString("Language", "EN");
		// The match is exact and case-sensitive: only "KO" and "JP" pick those languages. "EN",
		// "ko", an empty string or any other value all give EN, so langCode always ends up 1, 2 or
		// 3.
		langCode = lang.Equals("KO") ? LANG.KO : (lang.Equals("JP") ? LANG.JP : LANG.EN);
	}

	/// <summary>
	/// Gives 1, 2 or 3. It reads the preference only when nothing has been read yet, so the first
	/// lookup of any text also loads the language.
	/// </summary>
	public int GetLangCode()
	{
		if (langCode == 0)
			RefreshLocalizedStringLanguae();
		return langCode;
	}

	/// <summary>
	/// Shared by every public getter. It finds the key's three texts in the given table and picks
	/// one by the current language code.
	/// </summary>
	string GetString(Dictionary<string, string[]> table, string key)
	{
		string[] texts;
		// A key missing from the table comes back as itself rather than throwing, so the screen
		// shows the raw key. For example, "SHOP_TITLE" asked of the common table returns
		// "SHOP_TITLE".
		if (!table.TryGetValue(key, out texts))
			return key;
		// Every entry holds exactly three strings and the code is 1 to 3, so the index stays
		// within 0 to 2. EN (2) reads index 1, giving "OK" for COMMON_OK.
		return texts[GetLangCode() - 1];
	}

	/// <summary>
	/// Each getter searches only its own table, so a key must be asked of the table it is written
	/// in. MAIN_STORY_BUTTON and STORY_TITLE both read "STORY" in English, but only through their
	/// own getters.
	/// </summary>
	public string GetLocalizedStringInCommon(string key) { return GetString(common, key); }
	public string GetLocalizedStringInMainScene(string key) { return GetString(mainScene, key); }
	public string GetLocalizedStringInMenuPopUp(string key) { return GetString(menuPopUp, key); }
	public string GetLocalizedStringInShopPopUp(string key) { return GetString(shopPopUp, key); }
	public string GetLocalizedStringInStoryMode(string key) { return GetString(storyMode, key); }
	public string GetLocalizedStringInDungeonMode(string key) { return GetString(dungeonMode, key); }
	public string GetLocalizedStringInRevivalPopUp(string key) { return GetString(revivalPopUp, key); }
	public string GetLocalizedStringInEpisodePopUp(string key) { return GetString(episodePopUp, key); }
	public string GetLocalizedStringInPortalPopUp(string key) { return GetString(portalPopUp, key); }
	public string GetLocalizedStringInReviewPopUp(string key) { return GetString(reviewPopUp, key); }
}
