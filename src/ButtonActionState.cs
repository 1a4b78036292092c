/*
 * Button actions: four stat increases, four stat views, then skill, card and done, numbered 0 to
 * 10.
 */
namespace Zombiez
{
    enum ButtonActionState
    {
        kAddStrength = 0,
        kAddCharisma,
        kAddLuck,
        kAddDevotion,
        kStatStrength,
        kStatCharisma,
        kStatLuck,
        kStatDevotion,
        kSkill,
        kCard,
        kDone,
    }
}
