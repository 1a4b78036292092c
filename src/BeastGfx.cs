/*
 * Animates a four-legged creature as a chain of eleven body parts: head, snout, fore, mid, rump,
 * stump, tail and four legs. Initialize colours the body and lays the spine out along +Y from the
 * origin. Each Update snaps the head to a given position, drags the other spine points after it
 * under fixed lengths, advances the breathing, stride and attack timers, and rewrites every part's
 * axes, depth, colour and force. Draw and AddToGibBarn pass every part on to the renderer or the
 * gib system. Update sets the leg, mid and snout positions, so it must run at least once before
 * either of them.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Zombiez
{
    class BeastGfx
    {
        /// <summary>
        /// Base colours, blended toward black by low health and then pain-tinted in Update. The
        /// head and snout use headColor, the tail uses tailColor, and every other part uses
        /// bodyColor.
        /// </summary>
        public Color headColor;
        public Color bodyColor;
        public Color tailColor;

        /// <summary>
        /// Each strength lies in 0..1. breathTicker is a phase in radians that drives the breathing
        /// scale. strideTicker counts seconds of walking and feeds the leg sine waves.
        /// </summary>
        private float breathStrength;
        private float breathTicker;
        private float strideStrength;
        private float strideTicker;

        /// <summary>
        /// The caller sets this to request a lunge. It is cleared only when Update starts an attack
        /// while none is running, so a request made during an attack waits for the next free frame.
        /// </summary>
        public bool attackNextChance;
        /// <summary>
        /// attackTicker counts down from 1 to 0 at 2.5 per second, so a lunge lasts 0.4 s.
        /// attackDirection is ±1 and picks the spin side. attackBasis is the lunge vector, fixed
        /// when the attack starts.
        /// </summary>
        private float attackTicker;
        private float attackDirection;
        private Vector2 attackBasis;

        /// <summary>
        /// Unit facing vector, eased each frame toward the neck direction plus dirTarget.
        /// </summary>
        private Vector2 dir;

        private BodyPart leftFore;
        private BodyPart rightFore;
        private BodyPart leftRump;
        private BodyPart rightRump;
        private BodyPart fore;
        private BodyPart mid;
        private BodyPart rump;
        private BodyPart stump;
        private BodyPart tail;
        private BodyPart head;
        private BodyPart snout;

        // Default body proportions.
        const float kBaseNeckLength = 1.1f;
        const float kBaseBodyLength = 1.5f;
        const float kBaseTailLength = 1.8f;
        const float kBaseSnoutLength = 1.5f;
        const float kBaseLegLength = 2.3f;
        const float kBaseHeadRad = 0.8f;
        const float kBaseForeRad = 1.0f;
        const float kBaseRumpRad = 0.9f;
        const float kBaseTailRetract = 0.5f;

        /// <summary>
        /// Angular frequency of the leg swing in radians per second, giving a period of 2π/5 ≈ 1.26
        /// s.
        /// </summary>
        const float kStrideSpeed = 5.0f;

        // lower and upper bound for breathing rate.
        const float kMinBreath = (float)Math.PI*1.0f;
        /// <summary>
        /// Breathing phase speed: at strength 0 the cycle takes 2 s, and at strength 1 it takes 0.5
        /// s.
        /// </summary>
        const float kMaxBreath = (float)Math.PI*4.0f;

        public BeastGfx()
        {
        }

        /// <summary>
        /// Spine points are spaced by the unscaled base lengths: head (0,0), fore (0,-1.1), rump
        /// (0,-2.6), stump (0,-3.5) and tail (0,-5.3).
        /// </summary>
        public void Initialize()
        {
            headColor = new Color(0.4f, 0.4f, 0.45f);
            bodyColor = new Color(0.4f, 0.4f, 0.45f);
            tailColor = new Color(0.4f, 0.4f, 0.45f);
	        breathStrength = 0.0f;
	        breathTicker = 0.0f;
	        strideStrength = 0.0f;
	        strideTicker = 0.0f;

	        dir = Vector2.UnitY;

            head.p = new Vector2(0.0f);
            fore.p = head.p - kBaseNeckLength * dir;
            rump.p = fore.p - kBaseBodyLength * dir;
            stump.p = rump.p - kBaseRumpRad * dir;
            tail.p = stump.p - kBaseTailLength * dir;
        }

        /// <summary>
        /// rad scales every length and size. health of 1 gives no darkening and 0 gives a 25% blend
        /// toward black. Each unit of painTicker shrinks rad by 15%.
        /// </summary>
        public void Update(float dt, Vector2 pos, Vector2 dirTarget, float rad, float health, float painTicker)
        {
	        // Update modulation strength.
	        rad *= 1.0f - 0.15f * painTicker;

	        Vector2 toPos = pos - head.p;

	        // The head has not moved this frame, so breathing and stride fade out. Moving raises
	        // breathing at 2 per second and stride at 4 per second, reaching a full stride after
	        // 0.25 s.
	        if (toPos.Length() < 0.001f)
	        {
		        breathStrength = MathHelper.Clamp(breathStrength - 0.1f*dt, 0.0f, 1.0f);
		        strideStrength = MathHelper.Clamp(strideStrength - 1.5f*dt, 0.0f, 1.0f);
	        }
	        else
	        {
		        breathStrength = MathHelper.Clamp(breathStrength + 2.0f*dt, 0.0f, 1.0f);

		        if (strideStrength < 0.01f)
		        {
			        // Restarts the stride phase when the legs were at rest, so the swing begins at
			        // sin(0) = 0 and not mid-step.
			        strideTicker = 0.0f;
		        }

		        strideStrength = MathHelper.Clamp(strideStrength + 4.0f * dt, 0.0f, 1.0f);
		        strideTicker += dt;
	        }

	        // The head lands exactly on pos. toPos was measured beforehand only to detect motion.
	        head.p += toPos;

	        breathTicker += dt*MathHelper.Lerp(kMinBreath, kMaxBreath, breathStrength);

	        // If an attack is requested and none is running, start one in a random direction.
	        if (attackNextChance && attackTicker <= 0.0f)
	        {
		        attackNextChance = false;
		        attackTicker = 1.0f;
		        attackDirection = (random.Next(2) == 0 ? -1.0f : 1.0f);
		        // The basis points backward, 4·rad·kBaseForeRad along -dir. At attackTicker 0.5
		        // the rotation below is ±π, which flips it to point straight ahead.
		        attackBasis = -4.0f * rad*kBaseForeRad*dir;
	        }

	        attackTicker = Math.Max(0.0f, attackTicker - 2.5f*dt);
	        // This equals 0.5·(1 - cos 2πt). It is 0 at t = 1 and t = 0 and 1 at t = 0.5, so the
	        // lunge peaks halfway through and eases in and out.
	        float envelope = 1.0f - 0.5f * (1.0f + (float)Math.Cos(2.0f * Math.PI * attackTicker));

	        // This gives the head a bobble before and after the attack.
	        Vector2 b = envelope*Rotate(attackBasis, 2.0f*(float)Math.PI*attackDirection*attackTicker);

	        // Fixed rotation of the lunge offset by a quarter turn against the attack side, used
	        // only to push the body sideways.
	        Vector2 abb = Rotate(b, attackDirection*(-0.5f)*MathHelper.Pi);

	        head.p += b;

	        // Fore and rump are pushed against dirTarget, the rump twice as far, plus the sideways
	        // attack shove.
	        Vector2 foreDisp = dt*(25.0f*dirTarget + 10.0f*abb);
	        fore.p -= foreDisp;
	        rump.p -= 2.0f*foreDisp;

	        Vector2 rumpDisp = head.p - rump.p;
	        // Moves the rump further from the head along their line, scaled by dt·200/(2.6·rad).
	        // 2.6 equals the base neck plus body length.
	        Vector2 rumpCorrect = dt*200.0f*rumpDisp/(rad*2.6f);

	        rump.p -= rumpCorrect;

	        // Enforce spline constraints.
            Vector2 foreToHead = head.p - fore.p;
	        // The UnitX fallback avoids normalizing a near-zero vector. The same guard is used for
	        // the other two spine segments.
	        Vector2 headToForeDir = (foreToHead.Length() < 0.001f) ? Vector2.UnitX : Vector2.Normalize(foreToHead);
	        // Fore, rump and stump are reset to exact rad-scaled distances along the current
	        // segment directions. This keeps the spine rigid in length while free to bend.
	        fore.p = head.p - rad*kBaseNeckLength*headToForeDir;

            Vector2 rumpToFore = fore.p - rump.p;
	        Vector2 foreToRumpDir = (rumpToFore.Length() < 0.001f) ? Vector2.UnitX : Vector2.Normalize(rumpToFore);
	        rump.p = fore.p - rad*kBaseBodyLength*foreToRumpDir;
	        stump.p = rump.p - rad*kBaseRumpRad*foreToRumpDir;

            Vector2 stumpToTail = stump.p - tail.p;
	        // This is taken before the tail moves and is used later only for the tail's width
	        // axis.
	        Vector2 tailToStumpDir = (stumpToTail.Length() < 0.001f) ? Vector2.UnitX : Vector2.Normalize(stumpToTail);
	        // The tail creeps toward the stump by dt·rad·0.5 of the gap each frame. It is then
	        // clamped so it never trails more than rad·kBaseTailLength behind.
	        tail.p += dt*rad*kBaseTailRetract*stumpToTail;

	        stumpToTail = stump.p - tail.p;

	        if (stumpToTail.Length() > rad*kBaseTailLength)
	        {
		        tail.p = stump.p - rad*kBaseTailLength*Vector2.Normalize(stumpToTail);
	        }

	        Vector2 dirRate = dt*(6.0f*foreToHead + 6.0f*dirTarget);

	        // Caps the turn step at unit length so a large dt or target cannot swing dir too far
	        // in one frame.
	        if (dirRate.Length() > 1.0f)
	        {
		        dirRate = Vector2.Normalize(dirRate);
	        }

	        dir = Vector2.Normalize(dir + dirRate);
	        float foreAmp = -strideStrength * (float)Math.Sin(kStrideSpeed*strideTicker);
	        // Rump legs lag the fore legs by 0.2π (36°), and the fore amplitude is negated, so the
	        // two pairs swing opposite to each other.
	        float rumpAmp = strideStrength*(float)Math.Sin(kStrideSpeed*strideTicker - 0.1f*2.0f*Math.PI);
	        float gray = MathHelper.Lerp(0.25f, 0.0f, health);
	        // A dead creature (health 0) gets no pain tint.
	        float painRate = (health > 0.0f) ? painTicker : 0.0f;
            Vector2 perp = new Vector2(-dir.Y, dir.X);
            // Legs sit 0.75 fore radii to either side of the spine. u swings along dir with the
            // stride and v gives each leg its width.
            Vector2 leftStart = 0.75f * rad * kBaseForeRad * perp; 
            Vector2 khat = 0.5f * foreAmp*rad*kBaseLegLength*dir;
            Vector2 lhat = 0.2f * rad * kBaseHeadRad * perp;

	        leftFore.p = fore.p - leftStart;
	        leftFore.u = khat;
	        leftFore.v = lhat;
	        leftFore.offset = new Vector2(1.0f, 0.0f);
	        leftFore.z = 1.0f;
	        leftFore.color = Pain.Tint(Color.Lerp(bodyColor, Color.Black, gray), painRate);
	        leftFore.force = 3.0f;

	        rightFore.p = fore.p + leftStart;
	        rightFore.u = khat;
	        rightFore.v = lhat;
	        rightFore.offset = new Vector2(1.0f, 0.0f);
	        rightFore.z = 1.0f;
	        rightFore.color = Pain.Tint(Color.Lerp(bodyColor, Color.Black, gray), painRate);
	        rightFore.force = 3.0f;

	        // Breathing scales only fore.u, by ±2.5%.
	        float scale = 1.0f + 0.025f*(float)Math.Sin(breathTicker);

	        khat = 0.5f*(rumpAmp*kBaseHeadRad*rad*kBaseLegLength*dir);
	        lhat = 0.2f*rad*kBaseHeadRad*perp;

	        leftRump.p = rump.p - leftStart;
	        leftRump.u = khat;
	        leftRump.v = lhat;
	        leftRump.offset = new Vector2(1, 0);
	        leftRump.z = 1;
            leftRump.color = Pain.Tint(Color.Lerp(bodyColor, Color.Black, gray), painRate);
	        leftRump.force = 3.0f;

	        rightRump.p = rump.p + leftStart;
	        rightRump.u = khat;
	        rightRump.v = lhat;
	        rightRump.offset = new Vector2(1, 0);
	        rightRump.z = 1;
	        rightRump.color = Pain.Tint(Color.Lerp(bodyColor, Color.Black, gray), painRate);
	        rightRump.force = 3.0f;

	        fore.u = rad*kBaseForeRad*scale*headToForeDir;
	        // Each body ellipse gets u along its spine segment and v as u turned a quarter turn,
	        // so v is perpendicular with the same length.
	        fore.v = new Vector2(-fore.u.Y, fore.u.X);
	        fore.offset = new Vector2(0, 0);
	        fore.z = 2.2f;
	        fore.color = Pain.Tint(Color.Lerp(bodyColor, Color.Black, gray), painRate);
	        fore.force = 1.0f;

	        rump.u = rad*kBaseRumpRad*foreToRumpDir;
	        rump.v = new Vector2(-rump.u.Y, rump.u.X);
	        rump.offset = new Vector2(0, 0);
	        rump.z = 2.2f;
	        rump.color = Pain.Tint(Color.Lerp(bodyColor, Color.Black, gray), painRate);
	        rump.force = 1.0f;

	        mid.p = 0.5f*(fore.p + rump.p);
	        // Summing both axes and scaling by 0.4 makes mid 0.8 times the average of fore and
	        // rump.
	        mid.u = 0.4f*(fore.u + rump.u);
	        mid.v = 0.4f*(fore.v + rump.v);
	        mid.offset = new Vector2(0, 0);
	        mid.z = 2.1f;
	        mid.color = Pain.Tint(Color.Lerp(bodyColor, Color.Black, gray), painRate);
	        mid.force = 0.5f;

	        stump.u = 0.3f*rump.u;
	        stump.v = 0.3f*rump.v;
	        stump.offset = new Vector2(0, 0);
	        stump.z = 2.3f;
	        stump.color = Pain.Tint(Color.Lerp(bodyColor, Color.Black, gray), painRate);
	        stump.force = 2.0f;

            Vector2 tailHat = 0.2f * rad * kBaseRumpRad * new Vector2(-tailToStumpDir.Y, tailToStumpDir.X);

	        // The tail spans half the stump-to-tail vector, and its width comes from the pre-move
	        // tail direction.
	        tail.u = 0.5f*stumpToTail;
	        tail.v = tailHat;
	        tail.offset = new Vector2(1, 0);
	        tail.z = 2.0f;
	        tail.color = Pain.Tint(Color.Lerp(tailColor, Color.Black, gray), painRate);
	        tail.force = 3.0f;

	        head.u = rad*kBaseHeadRad*dir;
	        head.v = rad*kBaseHeadRad*perp;
            head.offset = new Vector2(0, 0);
	        head.z = 2.5f;
	        head.color = Pain.Tint(Color.Lerp(headColor, Color.Black, gray), painRate);
	        head.force = 3.0f;

	        // The snout shares the head centre but uses offset (1,0) and a longer axis along dir.
	        snout.p = head.p;
            snout.u = 0.5f * rad * kBaseSnoutLength * dir;
            snout.v = 0.4f * rad * kBaseHeadRad * perp;
            snout.offset = new Vector2(1, 0);
	        snout.z = 2.4f;
	        snout.color = Pain.Tint(Color.Lerp(headColor, Color.Black, gray), painRate);
	        snout.force = 3.0f;
        }

        public void Draw(ZGraphics zGraphics)
        {
	        leftFore.Draw(zGraphics);
	        rightFore.Draw(zGraphics);
	        leftRump.Draw(zGraphics);
	        rightRump.Draw(zGraphics);

	        fore.Draw(zGraphics);
	        mid.Draw(zGraphics);
	        rump.Draw(zGraphics);
	        stump.Draw(zGraphics);
	        tail.Draw(zGraphics);
	        head.Draw(zGraphics);
	        snout.Draw(zGraphics);
        }

        /// <summary>
        /// Each part gets its own random velocity in the square [-force, force]² and a spin in
        /// [-rotForce/2, rotForce/2).
        /// </summary>
        public void AddToGibBarn(GibBarn gibBarn, Random rand, float force, float rotForce)
        {
	        leftFore.AddToGibBarn(gibBarn, force*RandomVector(rand), rotForce*((float)rand.NextDouble()-0.5f));
	        rightFore.AddToGibBarn(gibBarn, force*RandomVector(rand), rotForce*((float)rand.NextDouble()-0.5f));
	        leftRump.AddToGibBarn(gibBarn, force*RandomVector(rand), rotForce*((float)rand.NextDouble()-0.5f));
	        rightRump.AddToGibBarn(gibBarn, force*RandomVector(rand), rotForce*((float)rand.NextDouble()-0.5f));

	        fore.AddToGibBarn(gibBarn, force*RandomVector(rand), rotForce*((float)rand.NextDouble()-0.5f));
	        mid.AddToGibBarn(gibBarn, force*RandomVector(rand), rotForce*((float)rand.NextDouble()-0.5f));
	        rump.AddToGibBarn(gibBarn, force*RandomVector(rand), rotForce*((float)rand.NextDouble()-0.5f));
	        stump.AddToGibBarn(gibBarn, force*RandomVector(rand), rotForce*((float)rand.NextDouble()-0.5f));
	        tail.AddToGibBarn(gibBarn, force*RandomVector(rand), rotForce*((float)rand.NextDouble()-0.5f));
	        head.AddToGibBarn(gibBarn, force*RandomVector(rand), rotForce*((float)rand.NextDouble()-0.5f));
	        snout.AddToGibBarn(gibBarn, force*RandomVector(rand), rotForce*((float)rand.NextDouble()-0.5f));
        }

        private static Vector2 RandomVector(Random rand)
        {
	        // Each component is uniform in [-1, 1), so the result is neither unit length nor
	        // uniform in direction.
	        return new Vector2(MathHelper.Lerp(-1.0f, 1.0f, (float)rand.NextDouble()), MathHelper.Lerp(-1.0f, 1.0f, (float)rand.NextDouble()));
        }

        /// <summary>
        /// Counter-clockwise rotation of v by t radians.
        /// </summary>
        private static Vector2 Rotate(Vector2 v, float t)
        {
            float s = (float)Math.Sin(t);
            float c = (float)Math.Cos(t);
            // Example: Rotate((1,0), π/2) gives (0,1).
            return new Vector2(v.X * c - v.Y * s, v.X * s + v.Y * c);
        }

        /// <summary>
        /// Shared by all instances and used only to pick the attack side. AddToGibBarn uses the
        /// Random passed in instead.
        /// </summary>
        private static System.Random random = new Random();
    }
}
