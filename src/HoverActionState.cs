/*
 * What the pointer is over; kBlank is zero, the default for an unset field.
 */
namespace Zombiez
{
    enum HoverActionState
    {
        kBlank = 0,
        kStat,
        kSkill,
        kZombie,
    }
}
