/*
 * Whether Battlefield places queued zombies (kActive) or is leveling.
 */
namespace Zombiez
{
    enum BattlefieldState
    {
        kActive,
        kLeveling
    }
}
