/*
 * Keeps a list of named color palettes, fills it from a fixed table when it is built, and serves
 * name lookups and filtered random picks from that list. The constructor sends each table row
 * through AddEntry, which builds a ColorPalette and passes it to Register. Register either appends
 * the palette and asks CloudEditorPage to lay it out, or, when that name already exists, points
 * the existing palette's action button at the newcomer. FindEntry looks names up and, when asked
 * to add, can build a new palette from a slash-separated name that carries color strings.
 * PickRandom draws from the same list and never returns the same palette twice in a row.
 * GetInstance creates one shared store on first use and returns it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

public sealed partial class PaletteStore
{
    #region Singleton

    /// <summary>
    /// Backing field for GetInstance; stays null until the first call and then holds that first
    /// store for every later call.
    /// </summary>
    private static PaletteStore instance;

    /// <summary>
    /// Registered palettes in insertion order, starting with the table order of the constructor.
    /// FindEntry returns the first exact name match, so order decides which entry wins when names
    /// repeat. PickRandom indexes into this list directly, so it must not be empty when a pick is
    /// made.
    /// </summary>
    public List<ColorPalette> Entries;
    /// <summary>
    /// Palette returned by the most recent PickRandom call. It is compared with == against each
    /// candidate so that two consecutive picks never return the same entry. It is null until the
    /// first pick.
    /// </summary>
    private ColorPalette _lastPick;

    public PaletteStore()
    {
        // The list must exist before the first AddEntry. Register calls FindEntry, which
        // enumerates Entries, and then appends to it.
        Entries = new List<ColorPalette>();
        // The first two rows use the AddEntry overload that sets priority to 1. Every later row
        // leaves priority at whatever the ColorPalette constructor assigns. This first row's name
        // key is also the fallback FindEntry returns when a slash-separated name cannot be turned
        // into a new palette.
        this.AddEntry(StringTable.Get(-1127018926), PaletteKind.Mixed, 1,
            new uint[] { 16777215, 0 });
        this.AddEntry(StringTable.Get(-1127018881), PaletteKind.Primaries, 1,
            new uint[] { 0, 16777215 });
        // Each row passes a display name taken from StringTable, a kind that PickRandom's
        // Primaries and Secondaries filters test, and a uint array handed unchanged to
        // ColorPalette. Array lengths vary from row to row. FindEntry builds arrays of the same
        // shape, with red in bits 16 to 23, green in bits 8 to 15 and blue in the low byte.
        this.AddEntry(StringTable.Get(-1127019128), PaletteKind.Primaries,
            new uint[] { 16443085, 7168858, 12255538, 16711753, 16764543 });
        this.AddEntry(StringTable.Get(-1127019113), PaletteKind.Mixed,
            new uint[] { 16777215, 11906049, 15514121, 15232540, 13901381, 1774881 });
        this.AddEntry(StringTable.Get(-1127019077), PaletteKind.Mixed,
            new uint[] { 16777215, 928003, 2697475, 3450963, 4086842, 16664171 });
        this.AddEntry(StringTable.Get(-1127019060), PaletteKind.Mixed,
            new uint[] { 16777215, 266573, 813995, 1121416, 1138312, 15749137 });
        this.AddEntry(StringTable.Get(-1127019071), PaletteKind.Primaries,
            new uint[] { 8208130, 10214987, 14718787, 16370092, 16776951 });
        this.AddEntry(StringTable.Get(-1127019053), PaletteKind.Primaries,
            new uint[] { 6260523, 3775607, 9500612, 16247442, 16318435 });
        this.AddEntry(StringTable.Get(-1127019035), PaletteKind.Mixed,
            new uint[] { 15592620, 0, 5473148, 7477015, 10070355 });
        this.AddEntry(StringTable.Get(-1127019023), PaletteKind.Primaries,
            new uint[] { 597036, 1398925, 8034815, 14079702, 14474467 });
        this.AddEntry(StringTable.Get(-1127019241), PaletteKind.Mixed,
            new uint[] { 16777215, 11873173, 12524716, 15149463, 15768003, 16020909 });
        this.AddEntry(StringTable.Get(-1127019221), PaletteKind.Mixed,
            new uint[] { 16121850, 1087577, 2980695, 4743510, 16156225 });
        this.AddEntry(StringTable.Get(-1127019205), PaletteKind.Mixed,
            new uint[] { 16777215, 5120373, 12065976, 11536640, 13668561, 16749371 });
        this.AddEntry(StringTable.Get(-1127019195), PaletteKind.Primaries,
            new uint[] { 3480320, 13527582, 13619066, 14529064, 16776162 });
        this.AddEntry(StringTable.Get(-1127019183), PaletteKind.Mixed,
            new uint[] { 16777215, 535642, 5010347, 16734017, 8195840 });
        this.AddEntry(StringTable.Get(-1127019143), PaletteKind.Mixed,
            new uint[] { 16777215, 2697513, 6970431, 12301736, 14354727, 15498819 });
        this.AddEntry(StringTable.Get(-1127019379), PaletteKind.Mixed,
            new uint[] { 16777215, 12720948, 13710924, 14370908, 15756411, 16614544 });
        this.AddEntry(StringTable.Get(-1127019361), PaletteKind.Primaries,
            new uint[] { 4338232, 16113292, 13160855, 11759661, 15409464 });
        this.AddEntry(StringTable.Get(-1127019345), PaletteKind.Mixed,
            new uint[] { 16777215, 4456448, 8979713, 9581885, 15360558, 16668160 });
        this.AddEntry(StringTable.Get(-1127019338), PaletteKind.Primaries,
            new uint[] { 0, 2206651, 3725777, 16383228, 16509958, 16545310 });
        this.AddEntry(StringTable.Get(-1127019299), PaletteKind.Primaries,
            new uint[] { 1521226, 104339, 10600318, 14083788, 15529191 });
        this.AddEntry(StringTable.Get(-1127019286), PaletteKind.Mixed,
            new uint[] { 16117180, 5061399, 10201419, 12527656, 14513408 });
        this.AddEntry(StringTable.Get(-1127019273), PaletteKind.Mixed,
            new uint[] { 16777215, 988997, 1118479, 7631988, 13195846, 14854717 });
        this.AddEntry(StringTable.Get(-1127019510), PaletteKind.Mixed,
            new uint[] { 16777215, 3552822, 7056078, 8765924, 11316396 });
        this.AddEntry(StringTable.Get(-1127019495), PaletteKind.Mixed,
            new uint[] { 16777215, 40627, 2080708, 5398407, 8575440, 14036869 });
        this.AddEntry(StringTable.Get(-1127019477), PaletteKind.Mixed,
            new uint[] { 16777215, 819421, 4185356, 4719990, 14483770, 16359690 });
        this.AddEntry(StringTable.Get(-1127019472), PaletteKind.Primaries,
            new uint[] { 16580514, 4074767, 4405802, 16698698, 16753664 });
        this.AddEntry(StringTable.Get(-1127019430), PaletteKind.Primaries,
            new uint[] { 3020346, 3447807, 15870976, 16034816, 16121600 });
        this.AddEntry(StringTable.Get(-1127019419), PaletteKind.Mixed,
            new uint[] { 16777215, 2816006, 5953511, 15194202, 16215046, 16261638 });
        this.AddEntry(StringTable.Get(-1127019401), PaletteKind.Primaries,
            new uint[] { 8675866, 7730452, 15264709, 16112660 });
        this.AddEntry(StringTable.Get(-1127017590), PaletteKind.Primaries,
            new uint[] { 15692, 13421670, 15479332, 16024100, 16777215 });
        this.AddEntry(StringTable.Get(-1127017576), PaletteKind.Primaries,
            new uint[] { 3608849, 14888030, 14925711, 15767160, 15918516 });
        this.AddEntry(StringTable.Get(-1127017557), PaletteKind.Primaries,
            new uint[] { 2837308, 11499045, 15462395, 15577698 });
        this.AddEntry(StringTable.Get(-1127017544), PaletteKind.Primaries,
            new uint[] { 1508871, 15131304, 15566149, 15572805, 15579973 });
        this.AddEntry(StringTable.Get(-1127017527), PaletteKind.Primaries,
            new uint[] { 2625542, 11086110, 14009259, 14867411, 16339779 });
        this.AddEntry(StringTable.Get(-1127017514), PaletteKind.Mixed,
            new uint[] { 16777215, 6295447, 9242516, 11751495, 16415262, 16751872 });
        this.AddEntry(StringTable.Get(-1127017500), PaletteKind.Primaries,
            new uint[] { 5585471, 13599380, 14721462, 15254231, 15855600 });
        this.AddEntry(StringTable.Get(-1127017487), PaletteKind.Mixed,
            new uint[] { 16777215, 2170430, 9872128, 14666023, 16404533, 16722954 });
        this.AddEntry(StringTable.Get(-1127017726), PaletteKind.Mixed,
            new uint[] { 16777215, 1294195, 14521624, 15100174, 16225548, 16557613 });
        this.AddEntry(StringTable.Get(-1127017682), PaletteKind.Mixed,
            new uint[] { 15592366, 8371416, 5672625, 4946310, 4271131 });
        this.AddEntry(StringTable.Get(-1127017673), PaletteKind.Mixed,
            new uint[] { 16381416, 948314, 1364341, 1384494, 11888421 });
        this.AddEntry(StringTable.Get(-1127017661), PaletteKind.Primaries,
            new uint[] { 8936036, 16730164, 16764873, 16768987, 16773101 });
        this.AddEntry(StringTable.Get(-1127017648), PaletteKind.Primaries,
            new uint[] { 11404882, 16181915, 16773331, 16774875 });
        this.AddEntry(StringTable.Get(-1127017604), PaletteKind.Primaries,
            new uint[] { 4718592, 7184045, 12638424, 15740976, 15790272 });
        this.AddEntry(StringTable.Get(-1127017850), PaletteKind.Primaries,
            new uint[] { 2841670, 13470377, 6024926, 4311223, 16433109 });
        this.AddEntry(StringTable.Get(-1127017837), PaletteKind.Mixed,
            new uint[] { 16777215, 1523205, 4902414, 15149741, 16491275, 16552924 });
        this.AddEntry(StringTable.Get(-1127017824), PaletteKind.Mixed,
            new uint[] { 16777215, 2045522, 3826840, 5264215, 6191256, 9278104 });
        this.AddEntry(StringTable.Get(-1127017807), PaletteKind.Mixed,
            new uint[] { 16777215, 985858, 12001285, 14430753, 15898967, 16725548 });
        this.AddEntry(StringTable.Get(-1127017772), PaletteKind.Primaries,
            new uint[] { 614033, 7648217, 14414591, 15440661, 15583628 });
        this.AddEntry(StringTable.Get(-1127017758), PaletteKind.Primaries,
            new uint[] { 131072, 16777215, 16773407, 16757279, 9134353 });
        this.AddEntry(StringTable.Get(-1127017735), PaletteKind.Mixed,
            new uint[] { 16777215, 657930, 2083839, 16719736, 16766497 });
        this.AddEntry(StringTable.Get(-1127017982), PaletteKind.Mixed,
            new uint[] { 16777215, 6758948, 10499469, 13015311, 13216407, 16736256 });
        this.AddEntry(StringTable.Get(-1127017964), PaletteKind.Mixed,
            new uint[] { 15060868, 4601626, 4870912, 12624199, 13961216 });
        this.AddEntry(StringTable.Get(-1127017949), PaletteKind.Primaries,
            new uint[] { 2038300, 14069381, 15023751, 15129551, 16433369 });
        this.AddEntry(StringTable.Get(-1127017906), PaletteKind.Mixed,
            new uint[] { 16777215, 2259505, 4467992, 5932103, 16463872, 16760989 });
        this.AddEntry(StringTable.Get(-1127017892), PaletteKind.Primaries,
            new uint[] { 4286010, 10022279, 15516928, 15588487, 15592941 });
        this.AddEntry(StringTable.Get(-1127017904), PaletteKind.Mixed,
            new uint[] { 16115618, 5375027, 10424888, 15747685, 15967616 });
        this.AddEntry(StringTable.Get(-1127017858), PaletteKind.Mixed,
            new uint[] { 16777215, 412019, 1715031, 8424214, 10275644, 15681315 });
        this.AddEntry(StringTable.Get(-1127018104), PaletteKind.Mixed,
            new uint[] { 15530686, 197377, 4671302, 8623179, 9814531 });
        this.AddEntry(StringTable.Get(-1127018091), PaletteKind.Mixed,
            new uint[] { 16777215, 21759, 196352, 12255487, 16711788, 16743936 });
        this.AddEntry(StringTable.Get(-1127018079), PaletteKind.Mixed,
            new uint[] { 16773807, 0, 8172688, 13834496, 16737792 });
        this.AddEntry(StringTable.Get(-1127018041), PaletteKind.Primaries,
            new uint[] { 524288, 15988730, 16711667, 572369, 13883851 });
        this.AddEntry(StringTable.Get(-1127018028), PaletteKind.Mixed,
            new uint[] { 16777215, 4072754, 6299452, 12587842, 14114111, 16033596 });
        this.AddEntry(StringTable.Get(-1127018011), PaletteKind.Mixed,
            new uint[] { 16777215, 731675, 745539, 6527828, 11457916, 11705391 });
        this.AddEntry(StringTable.Get(-1127017998), PaletteKind.Primaries,
            new uint[] { 4803140, 8618881, 14176060, 15448219, 16553867 });
        this.AddEntry(StringTable.Get(-1127018240), PaletteKind.Mixed,
            new uint[] { 16777215, 2582400, 7317975, 11548951, 13011290, 14963321 });
        this.AddEntry(StringTable.Get(-1127018219), PaletteKind.Primaries,
            new uint[] { 11546118, 15581269, 16119417, 16299575 });
        this.AddEntry(StringTable.Get(-1127018201), PaletteKind.Primaries,
            new uint[] { 4004864, 15784104, 8829105, 15914644, 16394752 });
        this.AddEntry(StringTable.Get(-1127018186), PaletteKind.Primaries,
            new uint[] { 0, 16050655, 9402218, 5197399, 6729459, 13102568 });
        this.AddEntry(StringTable.Get(-1127018169), PaletteKind.Mixed,
            new uint[] { 16777215, 1342825, 1550470, 1732916, 1817908, 3410467 });
        this.AddEntry(StringTable.Get(-1127018152), PaletteKind.Primaries,
            new uint[] { 15528643, 16162435, 15707413, 939596, 1975572 });
        this.AddEntry(StringTable.Get(-1127018138), PaletteKind.Primaries,
            new uint[] { 0, 15745365, 16745018, 15921775, 16775101, 9818039 });
        this.AddEntry(StringTable.Get(-1127018353), PaletteKind.Primaries,
            new uint[] { 1053719, 7836584, 10994649, 12228658, 15456676 });
        this.AddEntry(StringTable.Get(-1127018341), PaletteKind.Primaries,
            new uint[] { 0, 5875727, 10409292, 12905832, 14876574, 15790813 });
        this.AddEntry(StringTable.Get(-1127018332), PaletteKind.Mixed,
            new uint[] { 16772564, 16755118, 14164527, 10160665, 10057530 });
        this.AddEntry(StringTable.Get(-1127018313), PaletteKind.Mixed,
            new uint[] { 15663023, 13568, 5538890, 7035448, 9417590 });
        this.AddEntry(StringTable.Get(-1127018303), PaletteKind.Primaries,
            new uint[] { 16777215, 16437385, 16751707, 16081738, 15544380, 3899779 });
        this.AddEntry(StringTable.Get(-1127018263), PaletteKind.Mixed,
            new uint[] { 16777215, 1736306, 3051148, 4303298, 14587421, 16565263 });
        this.AddEntry(StringTable.Get(-1127018254), PaletteKind.Primaries,
            new uint[] { 3106149, 8628121, 15964219, 16312935, 16777088 });
        this.AddEntry(StringTable.Get(-1127018465), PaletteKind.Mixed,
            new uint[] { 16777215, 2046285, 2589276, 7385968, 11259000 });
        this.AddEntry(StringTable.Get(-1127018462), PaletteKind.Mixed,
            new uint[] { 16777215, 16528716, 2695711, 1275005, 704444 });
        this.AddEntry(StringTable.Get(-1127018442), PaletteKind.Mixed,
            new uint[] { 16777215, 7255497, 9628160, 12213476, 15864187, 16329226 });
        this.AddEntry(StringTable.Get(-1127018404), PaletteKind.Mixed,
            new uint[] { 14744492, 2038797, 3645306, 7908962, 12302153 });
        this.AddEntry(StringTable.Get(-1127018394), PaletteKind.Mixed,
            new uint[] { 16777215, 1285024, 1327474, 5789268, 7476316, 15571981 });
        this.AddEntry(StringTable.Get(-1127018371), PaletteKind.Primaries,
            new uint[] { 5457712, 16770193, 14935451, 14929751, 16750377 });
        this.AddEntry(StringTable.Get(-1127016561), PaletteKind.Mixed,
            new uint[] { 16777215, 0, 16339505 });
        this.AddEntry(StringTable.Get(-1127016556), PaletteKind.Mixed,
            new uint[] { 16777215, 41136, 6965820, 13382463, 15427649, 15583569 });
        // This row is the only one in the table with PaletteKind.Secondaries. Under the
        // Secondaries filter of PickRandom, the candidates are therefore this palette plus every
        // Mixed palette.
        this.AddEntry(StringTable.Get(-1127016539), PaletteKind.Secondaries,
            new uint[] { 16777215, 533553, 743806, 1261130, 6858690, 12571862 });
        this.AddEntry(StringTable.Get(-1127016519), PaletteKind.Primaries,
            new uint[] { 15462132, 4852618, 9655267, 12812542, 12893659 });
        this.AddEntry(StringTable.Get(-1127016481), PaletteKind.Mixed,
            new uint[] { 16777215, 1116674, 2498379, 3747203, 4408634, 12751120 });
        this.AddEntry(StringTable.Get(-1127016474), PaletteKind.Mixed,
            new uint[] { 15788467, 4700826, 10309660, 15990827, 16488194 });
        this.AddEntry(StringTable.Get(-1127016459), PaletteKind.Mixed,
            new uint[] { 16777215, 4627972, 12162311, 13649178, 16346632, 16372489 });
        this.AddEntry(StringTable.Get(-1127016702), PaletteKind.Mixed,
            new uint[] { 15588844, 7548778, 11019649, 11745404, 13599195 });
        this.AddEntry(StringTable.Get(-1127016664), PaletteKind.Mixed,
            new uint[] { 16777215, 11769279, 13401787, 14244792, 14562694, 16394842 });
        this.AddEntry(StringTable.Get(-1127016649), PaletteKind.Mixed,
            new uint[] { 16777215, 1717286, 8884615, 14673092, 15889020, 16139101 });
        this.AddEntry(StringTable.Get(-1127016635), PaletteKind.Primaries,
            new uint[] { 4612435, 10022348, 12779487, 15251528, 16739138 });
        this.AddEntry(StringTable.Get(-1127016619), PaletteKind.Mixed,
            new uint[] { 16777215, 480420, 16450305 });
        this.AddEntry(StringTable.Get(-1127016578), PaletteKind.Primaries,
            new uint[] { 787204, 13268611, 15090813, 16096193, 16766676 });
        this.AddEntry(StringTable.Get(-1127016817), PaletteKind.Primaries,
            new uint[] { 4072010, 15520479, 9924787, 15844255, 15901132 });
        this.AddEntry(StringTable.Get(-1127016807), PaletteKind.Mixed,
            new uint[] { 1115155, 13895844, 15407958, 15946631, 16751814 });
        this.AddEntry(StringTable.Get(-1127016795), PaletteKind.Mixed,
            new uint[] { 16777215, 15967, 155020, 1081289, 2339035, 1479589 });
        this.AddEntry(StringTable.Get(-1127016783), PaletteKind.Mixed,
            new uint[] { 16777215, 1679554, 2369062, 2370928, 4212810, 4677734 });
        this.AddEntry(StringTable.Get(-1127016741), PaletteKind.Mixed,
            new uint[] { 15062426, 2692624, 3951458, 16199168, 16682012 });
        this.AddEntry(StringTable.Get(-1127016734), PaletteKind.Mixed,
            new uint[] { 16777215, 1653762, 4471366, 16356927, 16358964, 16541001 });
        this.AddEntry(StringTable.Get(-1127016715), PaletteKind.Mixed,
            new uint[] { 16777215, 394758, 5546288, 15255728, 16121895, 16417310 });
        this.AddEntry(StringTable.Get(-1127016951), PaletteKind.Mixed,
            new uint[] { 16777215, 7368888, 15249415, 15402375, 15741781, 16734528 });
        this.AddEntry(StringTable.Get(-1127016935), PaletteKind.Mixed,
            new uint[] { 16777215, 226079, 298022, 5844231, 11321115, 15910724 });
        this.AddEntry(StringTable.Get(-1127016924), PaletteKind.Primaries,
            new uint[] { 3287375, 16441185, 15838769, 16012317, 13486410 });
        this.AddEntry(StringTable.Get(-1127016907), PaletteKind.Mixed,
            new uint[] { 5856090, 910760, 1360802, 8189082, 12123545 });
        this.AddEntry(StringTable.Get(-1127016868), PaletteKind.Primaries,
            new uint[] { 925738, 11254741, 13383208, 13588534, 16757674 });
        this.AddEntry(StringTable.Get(-1127016858), PaletteKind.Mixed,
            new uint[] { 16777215, 33023, 12672696, 16735579, 16745819, 16768091 });
        this.AddEntry(StringTable.Get(-1127016842), PaletteKind.Mixed,
            new uint[] { 16777215, 4210237, 5526097, 7368815, 9539985, 12237498 });
        this.AddEntry(StringTable.Get(-1127017085), PaletteKind.Mixed,
            new uint[] { 16777215, 4343106, 4876618, 4691015, 5688918, 6945385 });
        this.AddEntry(StringTable.Get(-1127017043), PaletteKind.Primaries,
            new uint[] { 0, 11748352, 14242560, 16740633, 16748362, 16758151 });
        this.AddEntry(StringTable.Get(-1127017036), PaletteKind.Mixed,
            new uint[] { 16777215, 2490678, 4851558, 8654264, 10827732, 13657087 });
        this.AddEntry(StringTable.Get(-1127016993), PaletteKind.Mixed,
            new uint[] { 0, 16711680, 16730698, 16739179, 16746375, 16756141 });
        this.AddEntry(StringTable.Get(-1127016981), PaletteKind.Primaries,
            new uint[] { 0, 16760576, 16764736, 16767595, 16769676, 16772536 });
        this.AddEntry(StringTable.Get(-1127016974), PaletteKind.Primaries,
            new uint[] { 2828324, 14354243, 16440763, 16773342, 15205671 });
        this.AddEntry(StringTable.Get(-1127017216), PaletteKind.Primaries,
            new uint[] { 3018019, 16772543, 16220220, 16074792, 16311489 });
        this.AddEntry(StringTable.Get(-1127017170), PaletteKind.Mixed,
            new uint[] { 16777215, 5286741, 10374991, 14090252, 16747080, 16750116 });
        this.AddEntry(StringTable.Get(-1127017184), PaletteKind.Mixed,
            new uint[] { 15794121, 3868697, 6461818, 7480381, 11131528 });
        this.AddEntry(StringTable.Get(-1127017139), PaletteKind.Primaries,
            new uint[] { 3427412, 3967384, 9294282, 16052170, 16304557 });
        this.AddEntry(StringTable.Get(-1127017128), PaletteKind.Mixed,
            new uint[] { 15459500, 5636120, 7422987, 9272366, 15340034 });
        this.AddEntry(StringTable.Get(-1127017116), PaletteKind.Primaries,
            new uint[] { 1653036, 4425075, 9886654, 13420198, 16776938 });
        this.AddEntry(StringTable.Get(-1127017100), PaletteKind.Primaries,
            new uint[] { 2766418, 14581506, 16775011, 16776617, 16777215 });
        this.AddEntry(StringTable.Get(-1127017315), PaletteKind.Mixed,
            new uint[] { 16238423, 1523394, 5267336, 8533413, 16222277 });
        this.AddEntry(StringTable.Get(-1127017298), PaletteKind.Mixed,
            new uint[] { 16777215, 1584736, 6393015, 7311285, 13999971, 14724733 });
        this.AddEntry(StringTable.Get(-1127017286), PaletteKind.Primaries,
            new uint[] { 0, 14559287, 14716207, 15910473, 15923448, 16223366 });
        this.AddEntry(StringTable.Get(-1127017271), PaletteKind.Primaries,
            new uint[] { 8723538, 5489335, 7058853, 13417660, 13419185 });
        this.AddEntry(StringTable.Get(-1127017257), PaletteKind.Mixed,
            new uint[] { 16777215, 6271661, 10079416, 11352645, 12208703, 12742470 });
        this.AddEntry(StringTable.Get(-1127017247), PaletteKind.Primaries,
            new uint[] { 3093, 5097430, 9356049, 11267838, 15597567 });
        this.AddEntry(StringTable.Get(-1127017457), PaletteKind.Mixed,
            new uint[] { 16777215, 5684258, 6295447, 12790093, 15359285, 15576860 });
        this.AddEntry(StringTable.Get(-1127017446), PaletteKind.Primaries,
            new uint[] { 2573630, 12044578, 15784792, 16646089, 16734802 });
        this.AddEntry(StringTable.Get(-1127017433), PaletteKind.Mixed,
            new uint[] { 16777215, 999495, 2665154, 12998400, 15690253, 16744192 });
        this.AddEntry(StringTable.Get(-1127017394), PaletteKind.Mixed,
            new uint[] { 16244309, 4204618, 7553867, 11750693, 15760903 });
        this.AddEntry(StringTable.Get(-1127017405), PaletteKind.Primaries,
            new uint[] { 658433, 10664462, 14063621, 14071662, 14936981 });
        this.AddEntry(StringTable.Get(-1127017390), PaletteKind.Primaries,
            new uint[] { 4392704, 8372913, 13491650, 14434822, 16616707 });
        this.AddEntry(StringTable.Get(-1127017351), PaletteKind.Primaries,
            new uint[] { 263172, 11621146, 15532300, 16554597, 16772527 });
        this.AddEntry(StringTable.Get(-1127015543), PaletteKind.Primaries,
            new uint[] { 3497531, 12898663, 14497290, 15836212, 15845935 });
        this.AddEntry(StringTable.Get(-1127015532), PaletteKind.Mixed,
            new uint[] { 0, 16537612, 16542474, 16287534, 16754983, 16632393 });
        this.AddEntry(StringTable.Get(-1127015489), PaletteKind.Mixed,
            new uint[] { 16777215, 6244451, 9857128, 11403673, 14231876, 16732765 });
        this.AddEntry(StringTable.Get(-1127015473), PaletteKind.Primaries,
            new uint[] { 5459206, 10927113, 13888528, 14277047, 16038167 });
        this.AddEntry(StringTable.Get(-1127015487), PaletteKind.Mixed,
            new uint[] { 16777215, 8236, 1456734, 3259816, 14603322, 16745993 });
        this.AddEntry(StringTable.Get(-1127015444), PaletteKind.Primaries,
            new uint[] { 3748394, 8354396, 15484281, 16615066, 16764573 });
        this.AddEntry(StringTable.Get(-1127015426), PaletteKind.Mixed,
            new uint[] { 16777215, 11781759, 6127202, 5265756, 16399934 });
        this.AddEntry(StringTable.Get(-1127015672), PaletteKind.Primaries,
            new uint[] { 0, 15531758, 7989701, 16361834, 16211542, 15414103 });
        this.AddEntry(StringTable.Get(-1127015656), PaletteKind.Mixed,
            new uint[] { 16777215, 15540109, 14030204, 11734886, 10027090, 6488117 });
        this.AddEntry(StringTable.Get(-1127015617), PaletteKind.Primaries,
            new uint[] { 9184024, 6196330, 8955486, 12563290, 15909978 });
        this.AddEntry(StringTable.Get(-1127015608), PaletteKind.Mixed,
            new uint[] { 16777215, 6684672, 13041664, 14892288, 14906880, 14921472 });
        this.AddEntry(StringTable.Get(-1127015594), PaletteKind.Mixed,
            new uint[] { 14606046, 29038, 38563, 328965, 1529950 });
        this.AddEntry(StringTable.Get(-1127015580), PaletteKind.Primaries,
            new uint[] { 4471351, 16250777, 14733604, 15761983, 12400460 });
        this.AddEntry(StringTable.Get(-1127015565), PaletteKind.Mixed,
            new uint[] { 14472832, 526344, 1907997, 2960685, 8170115 });
        this.AddEntry(StringTable.Get(-1127015779), PaletteKind.Mixed,
            new uint[] { 336677, 2191440, 10920707, 12388610, 15892737 });
        this.AddEntry(StringTable.Get(-1127015772), PaletteKind.Primaries,
            new uint[] { 9589801, 9352115, 12966103, 13798997, 16113054 });
        this.AddEntry(StringTable.Get(-1127015733), PaletteKind.Primaries,
            new uint[] { 5061430, 6340448, 12376450, 15879229, 16745305 });
        this.AddEntry(StringTable.Get(-1127015723), PaletteKind.Primaries,
            new uint[] { 2039326, 14467631, 16109071, 16177996, 16776116 });
        this.AddEntry(StringTable.Get(-1127015712), PaletteKind.Primaries,
            new uint[] { 3289935, 16446935, 13091243, 5624999, 15821933 });
        this.AddEntry(StringTable.Get(-1127015926), PaletteKind.Primaries,
            new uint[] { 6227465, 13281622, 15820859, 16253206, 16572271 });
        this.AddEntry(StringTable.Get(-1127015917), PaletteKind.Mixed,
            new uint[] { 15525808, 393274, 3089298, 7565456, 15441679 });
        // Runs once, after all rows are registered, and passes null instead of a palette. Each new
        // palette has already been passed individually to ApplyLayout inside Register. Because the
        // constructor touches CloudEditorPage.Instance here and in Register, that page must
        // already exist before the store is built.
        CloudEditorPage.Instance.ApplyLayout(null);
    }

    /// <summary>
    /// Creates the store on the first call and returns the same object afterwards. The constructor
    /// is public as well, so a separate `new PaletteStore()` gives an independent list that this
    /// method does not return.
    /// </summary>
    public static PaletteStore GetInstance()
    {
        if (instance == null)
        {
            instance = new PaletteStore();
        }
        return instance;
    }
    #endregion

    /// <summary>
    /// Draws palettes at random until one passes the filter and differs from the previous pick,
    /// then records and returns it. ColorFilter.Any accepts any entry other than the last pick.
    /// Light and Dark test the palette's background through ClientHelpers.IsDarkColor. Primaries
    /// accepts the Primaries and Mixed kinds, and Secondaries accepts the Secondaries and Mixed
    /// kinds.
    /// </summary>
    public ColorPalette PickRandom(Random rng, ColorFilter colorTypes)
    {
        ColorPalette col;
        while (true)
        {
            // Random.Next() never returns a negative value, so the remainder is a valid index. For
            // example, with 150 entries, a draw of 1003 gives index 1003 % 150 = 103. An empty
            // list makes this a division by zero.
            col = Entries[rng.Next() % Entries.Count];
            // Rejecting the previous result makes back-to-back calls differ. The check runs before
            // any filter, so a repeat is redrawn even under ColorFilter.Any.
            if (col == _lastPick)
            {
                continue;
            }
            // Any skips the background conversion and the shade test entirely, so the first
            // non-repeat draw is returned.
            if (colorTypes == ColorFilter.Any)
            {
                break;
            }
            // The background is converted and classified for every filter other than Any,
            // including the kind-based filters that never use the result in the switch.
            Color color = (Color)col.background.ToColor();
            bool dark = ClientHelpers.IsDarkColor(color);
            // `continue` inside this switch restarts the outer while loop with a fresh draw, while
            // `break` only leaves the switch. Every case that reaches `break` then goes on to the
            // shade check below. A filter value not named in any case passes the switch unchanged.
            switch (colorTypes)
            {
                case ColorFilter.Light:
                    if (dark)
                    {
                        continue;
                    }
                    break;
                case ColorFilter.Dark:
                    if (!dark)
                    {
                        continue;
                    }
                    break;
                case ColorFilter.Primaries:
                    // Mixed palettes count as matches for both the Primaries and the Secondaries
                    // filters, so they are eligible under either.
                    if (col.kind != PaletteKind.Primaries && col.kind != PaletteKind.Mixed)
                    {
                        continue;
                    }
                    break;
                case ColorFilter.Secondaries:
                    if (col.kind != PaletteKind.Secondaries)
                    {
                        if (col.kind != PaletteKind.Mixed)
                        {
                            continue;
                        }
                    }
                    break;
            }
            // Applies the shade rule again after the switch. This rejects only for the Light and
            // Dark filters, so under Primaries or Secondaries a palette passes whether its
            // background is dark or light.
            if (dark)
            {
                if (colorTypes == ColorFilter.Light)
                {
                    continue;
                }
            }
            else
            {
                if (colorTypes == ColorFilter.Dark)
                {
                    continue;
                }
            }
            // Reached only when the candidate is not the last pick and has passed the filter, so
            // the loop ends with `col` accepted.
            break;
        }
        // Stored only on success, so rejected draws do not change which palette counts as the
        // previous one.
        _lastPick = col;
        return col;
    }

    /// <summary>
    /// Sets priority on the new palette before Register runs, so the value is already in place when
    /// the palette is laid out or attached to an existing button. It returns the newly built object
    /// even when Register keeps an older entry of the same name in Entries.
    /// </summary>
    public ColorPalette AddEntry(string name, PaletteKind kind, int priority, uint[] cols)
    {
        ColorPalette c = new ColorPalette(name, kind, cols);
        c.priority = priority;
        this.Register(c);

        return c;
    }

    /// <summary>
    /// Same as the other overload but leaves priority as the ColorPalette constructor sets it.
    /// </summary>
    public ColorPalette AddEntry(string name, PaletteKind kind, uint[] cols)
    {
        ColorPalette c = new ColorPalette(name, kind, cols);
        this.Register(c);
        return c;
    }

    /// <summary>
    /// Looks the name up without the add path, so no slash parsing or palette creation happens
    /// here. A new name is appended to Entries and passed to CloudEditorPage.ApplyLayout. A
    /// repeated name does not touch Entries; the incoming palette only replaces what the existing
    /// entry's button shows.
    /// </summary>
    public void Register(ColorPalette col)
    {
        ColorPalette exist = this.FindEntry(col.name, false);
        if (exist != null)
        {
            // The duplicate branch relies on the existing palette already having a host whose
            // actionButton is set. If that button is null, registration stops with an exception.
            Button btn = exist.host.actionButton;
            if (btn == null)
            {
                throw new Exception(StringTable.Get(-1127015898));
            }
            // The button's content is rebuilt from the incoming palette and its Tag is pointed at
            // it. The list still holds the older object, so FindEntry keeps returning the old
            // palette for this name.
            btn.Content = CloudEditorPage.Instance.CreateLayoutPanel(col, true);
            btn.Tag = col;
        }
        else
        {
            // Appending and then laying out keeps Entries and the editor page in step for each new
            // name.
            Entries.Add(col);
            CloudEditorPage.Instance.ApplyLayout(col);
        }
    }

    /// <summary>
    /// Looks a palette up by exact, case-sensitive name. With bAdd set to false, a miss returns
    /// null. With bAdd set to true, the name is read as "base/color/color/...", and the method may
    /// create and register a new palette.
    /// </summary>
    public ColorPalette FindEntry(string name, bool bAdd)
    {
        // A null name throws when the caller asked to add and returns null for a plain lookup.
        if (name == null)
        {
            if (bAdd)
            {
                throw new Exception();
            }
            return null;
        }
        foreach (ColorPalette col in this.Entries)
        {
            if (col.name == name)
            {
                return col;
            }
        }
        // Plain lookups stop here. The parsing below runs only for callers that want a palette
        // created when none matches.
        if (!bAdd)
        {
            return null;
        }
        // Empty segments are dropped. For example, "A//x/y" splits into ["A", "x", "y"], and "A/"
        // splits into just ["A"].
        string[] strs = name.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        // A name with no color segments, such as "A" or "A/", cannot define a palette and gets the
        // first table entry instead. That fallback lookup uses bAdd set to false, so it returns
        // null if no palette of that name is present.
        if (strs == null || strs.Length <= 1)
        {
            return this.FindEntry(StringTable.Get(-1127018926), false);
        }
        // The base name is searched next. If "A/x/y" was missed but "A" exists, the existing
        // palette is returned and the colors given in the name are ignored.
        name = strs[0];
        foreach (ColorPalette col in this.Entries)
        {
            if (col.name == name)
            {
                return col;
            }
        }
        // One slot per color segment. "A/x/y" gives a two-element array.
        uint[] arr = new uint[strs.Length - 1];
        for (int i = 1; i < strs.Length; i++)
        {
            VisualKit.ArgbColor rgb;
            // A single unparseable segment discards the whole request and returns the fallback
            // palette, not a partial one.
            if (!CloudWorkspace.TryParseColor(strs[i], out rgb))
            {
                return this.FindEntry(StringTable.Get(-1127018926), false);
            }
            // Packs the parsed channels into a 24-bit value, and no alpha is stored. For example,
            // Red 0x12, Green 0x34 and Blue 0x56 give 0x123456, which is 1193046.
            arr[i - 1] = (uint)((rgb.Red << 16) | (rgb.Green << 8) | rgb.Blue);
        }
        // The new palette is stored under the base name only, not the full slash-separated string,
        // and is always of the Mixed kind. A later plain lookup of "A" finds it, and so does the
        // add path for "A/..." with any colors.
        ColorPalette nc = new ColorPalette(name, PaletteKind.Mixed, arr);
        // Register's own lookup of the base name misses here, since the search above already
        // failed. Register therefore appends it to Entries and lays it out.
        this.Register(nc);
        return nc;
    }
}
