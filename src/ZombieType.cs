namespace Zombiez
{
    /// <summary>
    /// Battlefield.Update treats the four Creep types as expendable when it places an Ender.
    /// </summary>
    enum ZombieType
    {
        Creep,
        CreepBeta,		// Secret; same as Creep
        CreepAdv,		// Advanced Creep
        CreepUlt,		// Ultimate Creep - MAYHEM...
    
        Warrior,
        Spitter,
	    Exploder,
        Swarm,
	    Bait,
        Bruiser,
        Titan,

        Absolved,		// Spawn type for Absolved
		Converted,	    // Spawn type for Converted

        /// <summary>
        /// An Ender or a zombie Knight turns on the aura glow and its light.
        /// </summary>
        Ender,		    // boss
        Knight,		// Knight Sprite
        Beast		// Beasts can enter any time
    }
}
