/*
 * Turns a story stage or a count of unlocked dungeon episodes into one line of dialog: the
 * speaker's name and the text in Korean, English or Japanese. The public KO, EN and JP getters fix
 * the language index at 0, 1 or 2. The story getters flatten chapter and level into a row of
 * storyDialogs, and the dungeon getters use the episode count minus one as a row of
 * dungeonDialogs. Both end in GetDialog, which returns a one-row table of speaker and text, or a
 * table with no rows when the index falls outside the list.
 */
using UnityEngine;

/// <summary>
/// Holds no per-instance state: both dialog lists are static and only read, so any instance returns
/// the same rows.
/// </summary>
public class CommonDialog : MonoBehaviour
{
	// speakers { KO, EN, JP }, as the dialog scripts know them
	static string[] DON = { "채집꾼 돈", "DON THE GATHERER", "採集家のドン" };
	/// <summary>
	/// Each name array is one object shared by every row that names that speaker. It is read with
	/// the same language index as the row's text, so index 2 gives the Japanese name alongside the
	/// Japanese line.
	/// </summary>
	static string[] PRIEST = { "주교 램지", "CARDINAL RAMSEY", "司教ラムジー" };
	static string[] APPLE = { "사과", "APPLE", "リンゴ" };
	static string[] GIRL = { "소녀", "GIRL", "少女" };
	static string[] KNIGHT = { "기사 스티브", "SIR STEVE", "騎士スティーブ" };
	static string[] GIRLDEAD = { "소녀의 시신", "GIRL CORPSE", "少女の遺体" };
	static string[] MASTER = { "마스터 마이클", "MASTER MICHAEL", "マスターマイケル" };
	static string[] GOBLIN = { "고블린", "GOBLIN", "ゴブリン" };
	static string[] DEMON = { "디먼", "DEMON", "デーモン" };
	static string[] PRINCESS = { "공주 메리", "PRINCESS MARY", "プリンセスメリー" };
	static string[] GOBBLER = { "고불러", "GOBBLER", "ゴブリナ" };
	static string[] ECO = { "에코", "ECO", "エコ" };
	static string[] CREATURE = { "크리쳐", "CREATURE", "クリーチャー" };
	static string[] MASTERNO = { "수염없는 마스터 마이클", "BEARDLESS MASTER MICHAEL", "ひげのないマスターマイケル" };

	// story stages 1..27: { speaker, KO, EN, JP }
	static object[][] storyDialogs = {
		new object[] { PRIEST, "잘 왔네, 돈. 마을을 위해 물건을 모아 주게.", "Welcome, Don. Gather what the village needs.", "よく来たね、ドン。村のために物を集めておくれ。" },
		new object[] { PRIEST, "훌륭하군! 이제 더 먼 곳으로 가 보게.", "Well done! Now go further.", "見事だ！もっと遠くへ行きなさい。" },
		new object[] { APPLE, "나를 찾았구나! 같이 가자.", "You found me! Let us go together.", "見つけてくれたね！一緒に行こう。" },
		new object[] { GIRL, "길을 잃었어요. 도와줘서 고마워요.", "I was lost. Thank you for your help.", "道に迷っていました。ありがとう。" },
		new object[] { KNIGHT, "고블린이 나타났다. 조심하게!", "Goblins are about. Be careful!", "ゴブリンが現れた。気をつけろ！" },
		new object[] { GIRLDEAD, "...", "...", "..." },
		new object[] { MASTER, "불꽃을 피해서 가거라.", "Keep away from the flames.", "炎を避けて進みなさい。" },
		new object[] { APPLE, "디먼이 따라 미끄러져!", "The demons slide with you!", "デーモンが一緒に滑ってくる！" },
		new object[] { KNIGHT, "숲이 가까워졌다.", "The forest is near.", "森が近づいてきた。" },
		new object[] { GOBLIN, "크크, 다음엔 안 놓쳐!", "Heh, next time you are mine!", "ククッ、次は逃がさないぞ！" },
		new object[] { MASTER, "숲의 돌은 퀘스트마다 나타난다.", "The forest's stones rise quest by quest.", "森の石はクエストごとに現れる。" },
		new object[] { GOBLIN, "여긴 우리 숲이야!", "This is our forest!", "ここはおれたちの森だ！" },
		new object[] { MASTER, "구멍 위에서는 멈출 수 없다.", "You cannot stop on a hole.", "穴の上では止まれない。" },
		new object[] { GOBLIN, "두고 보자!", "You will see!", "覚えてろ！" },
		new object[] { DEMON, "누가 감히 내 숲에!", "Who dares to enter my forest!", "誰がわしの森に！" },
		new object[] { MASTER, "디먼을 조심하거라.", "Beware of the demon.", "デーモンに気をつけなさい。" },
		new object[] { GOBLIN, "대장님이 화났어!", "The boss is angry!", "ボスが怒ってる！" },
		new object[] { GOBLIN, "도망가자!", "Run!", "逃げろ！" },
		new object[] { MASTER, "성이 보인다.", "The castle is in sight.", "城が見えてきた。" },
		new object[] { DON, "드디어 숲을 지났다!", "The forest is behind me at last!", "ついに森を抜けた！" },
		new object[] { MASTER, "성 안은 길이 숨겨져 있다.", "The castle hides its ways.", "城の中は道が隠れている。" },
		new object[] { PRINCESS, "누가 나를 구하러 왔나요?", "Has someone come to save me?", "誰か助けに来てくれたの？" },
		new object[] { KNIGHT, "공주님을 지켜라!", "Protect the princess!", "姫を守れ！" },
		new object[] { MASTER, "거의 다 왔다.", "You are almost there.", "もうすぐだ。" },
		new object[] { PRINCESS, "고마워요, 돈!", "Thank you, Don!", "ありがとう、ドン！" },
		new object[] { DEMON, "이걸로 끝이 아니다!", "This is not the end!", "これで終わりではないぞ！" },
		new object[] { DON, "마을로 돌아가자.", "Time to go home.", "村に帰ろう。" },
	};

	// dungeon episodes 1..16: { speaker, KO, EN, JP }
	static object[][] dungeonDialogs = {
		new object[] { KNIGHT, "던전 깊은 곳에서 자네를 기다렸네.", "I waited for you deep in the dungeon.", "ダンジョンの奥で君を待っていた。" },
		new object[] { GOBBLER, "손님, 골드 있어?", "Got gold, customer?", "お客さん、ゴールドある？" },
		new object[] { PRINCESS, "여기는 어두워요.", "It is dark here.", "ここは暗いわ。" },
		new object[] { DEMON, "던전은 내 것이다!", "The dungeon is mine!", "ダンジョンはわしのものだ！" },
		new object[] { DEMON, "또 왔느냐!", "You again!", "また来たか！" },
		new object[] { PRINCESS, "보석을 찾았나요?", "Have you found the gems?", "宝石は見つかった？" },
		new object[] { KNIGHT, "더 깊이 내려가게.", "Go deeper.", "もっと深く行け。" },
		new object[] { ECO, "나는 에코, 던전의 왕이다.", "I am Eco, king of the dungeon.", "わしはエコ、ダンジョンの王だ。" },
		new object[] { PRIEST, "신의 가호가 있기를.", "Blessings on you.", "神のご加護を。" },
		new object[] { ECO, "내 보석을 돌려다오.", "Give back my gems.", "わしの宝石を返せ。" },
		new object[] { DEMON, "끝까지 가 보자!", "To the very end!", "最後まで行こう！" },
		new object[] { APPLE, "여기서 또 만나네!", "We meet again here!", "またここで会ったね！" },
		new object[] { CREATURE, "크르르...", "Grrr...", "グルル…" },
		new object[] { PRINCESS, "이제 집에 가요.", "Let us go home now.", "もう帰りましょう。" },
		new object[] { DEMON, "내가 졌다...", "I am beaten...", "わしの負けだ…" },
		new object[] { MASTERNO, "수염이 사라졌어!", "My beard is gone!", "ひげがなくなった！" },
	};

	/// <summary>
	/// The language index here runs 0 for KO, 1 for EN and 2 for JP, one below the 1-based LANGUAGE
	/// enum and the LocalizedString codes.
	/// </summary>
	public string[,] GetStoryModeDialogStringKO(int chapter, int level) { return GetStoryModeDialogString(chapter, level, 0); }
	public string[,] GetStoryModeDialogStringEN(int chapter, int level) { return GetStoryModeDialogString(chapter, level, 1); }
	public string[,] GetStoryModeDialogStringJP(int chapter, int level) { return GetStoryModeDialogString(chapter, level, 2); }

	/// <summary>
	/// The count is 1-based. A count of 1 reads row 0 (the knight waiting deep in the dungeon), and
	/// a count of 16 reads the last row. A count of 0, or of 17 and above, gives an empty table.
	/// </summary>
	public string[,] GetDungeonModeDialogStringKO(int unlockedEpisodeCount) { return GetDialog(dungeonDialogs, unlockedEpisodeCount - 1, 0); }
	public string[,] GetDungeonModeDialogStringEN(int unlockedEpisodeCount) { return GetDialog(dungeonDialogs, unlockedEpisodeCount - 1, 1); }
	public string[,] GetDungeonModeDialogStringJP(int unlockedEpisodeCount) { return GetDialog(dungeonDialogs, unlockedEpisodeCount - 1, 2); }

	string[,] GetStoryModeDialogString(int chapter, int level, int lang)
	{
		// Each chapter spans ten rows. Chapter 1, level 3 gives (0 * 10) + 3 - 1 = 2, the apple's
		// row, and chapter 2, level 1 gives 10. Chapter 3, level 7 gives 26, the last of the 27
		// rows, while chapter 3, level 8 gives 27 and so an empty table. A level above 10 reaches
		// into the next chapter's rows.
		return GetDialog(storyDialogs, (chapter - 1) * 10 + level - 1, lang);
	}

	// the rows of one dialog: { speaker, text }
	string[,] GetDialog(object[][] dialogs, int idx, int lang)
	{
		// An out-of-range index, negative included, gives a table of zero rows and two columns
		// rather than throwing, so a caller that loops over the rows shows nothing.
		if (idx < 0 || idx >= dialogs.Length)
			return new string[0, 2];

		// Column 0 of a row is the speaker's name array and columns 1 to 3 are the texts, so the
		// text for language index lang sits at 1 + lang: EN (1) reads column 2.
		object[] dialog = dialogs[idx];
		// A found row always yields exactly one result row: [0, 0] is the speaker's name and [0,
		// 1] the text, both in the same language.
		return new string[,] {
			{ ((string[])dialog[0])[lang], (string)dialog[1 + lang] },
		};
	}
}
