/*
 * Stores game cards in fixed arrays of 1024 slots and draws them at random, sorting each added
 * card into a regular list or a base list. The luck-weighted draws treat each list as groups of
 * three: they pick a random group, then a roll may step to the second or third card in that group.
 * The position, size and image properties are stored values that nothing here reads.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Zombiez
{
    class CardList
    {

        const int kMaxCards = 1024;

        Button[] cardList;
		Button[] baseList;
        Button[] towerList;

        int xPos;
        int yPos;
        int width;
        int height;
        Texture2D cardImage;

        System.Random random;
        int luckMeter;

        int totalCards;
        int totalBaseCards;

        public CardList()
        {
            totalCards = 0;
            cardList = new Button[kMaxCards];
			baseList = new Button[kMaxCards];
            towerList = new Button[kMaxCards];
            random = new Random();
        }

        /// <summary>
        /// Base cards go to the base list, other non-passive cards go to the regular list, and
        /// passive non-base cards are not stored at all. Each add takes the next slot, so the luck
        /// draws expect cards to arrive in groups of three.
        /// </summary>
        public void addCard(Button b)
        {
            if (b.baseCard)
            {
                baseList[totalBaseCards] = b;
                totalBaseCards++;
            }
            else if (!b.passive)
            {
                cardList[totalCards] = b;
                totalCards++;
            }
        }

        public Button getCard(int i)
        {
            return cardList[i];
        }
        public Button getBaseCard(int i) {
            return baseList[i];
        }

        public Button getRandomCard()
        {
            // Uniform over the stored regular cards; Next excludes its upper bound, so the index
            // runs from 0 to totalCards-1.
            int card = random.Next(0, totalCards);
            return cardList[card];
        }

        public Button getRandomCard(int luck)
        {
            double randNum = random.NextDouble();
            // Picks the first card of a whole group of three. With 10 cards, totalCards / 3 is 3,
            // so the index is 0, 3 or 6 and the tenth card is never a starting point.
            int card = random.Next(0, totalCards / 3) * 3;
            luckMeter += luck;

            // With luck equal to Vars.luckMult the bonus is zero, and this step happens when the
            // roll exceeds 0.89, about 11% of draws. Each point of luck above that adds 0.07 to
            // the roll here and 0.03 in the second check against 0.99. Both steps can fire,
            // landing on the group's third card.
            if (randNum + (7f * (luck - 1f * Vars.luckMult)) / 100f > 0.89)
            {
                card++;
                luckMeter = Math.Max(luckMeter - 450, 0);
            }
            if (randNum + (3f * (luck - 1f * Vars.luckMult)) / 100f > 0.99)
            {
                card++;
                luckMeter = Math.Max(luckMeter - 500, 0);
            }
            return cardList[card];
        }
        public Button getRandomBaseCard(int luck) {
            double randNum = random.NextDouble();
            int card = random.Next(0, totalBaseCards / 3) * 3;
            if (randNum + (7f * (luck - 1f * Vars.luckMult)) / 100f > 0.89) {
                card++;
            }
            if (randNum + (3f * (luck - 1f * Vars.luckMult)) / 100f > 0.99) {
                card++;
            }
            return baseList[card];
        }

        public int TotalCards
        {
            get { return totalCards; }
            set { totalCards = value; }
        }

        public Texture2D CardImage
        {
            get { return cardImage; }
            set { cardImage = value; }
        }

        public int XPos
        {
            get { return xPos; }
            set { xPos = value; }
        }

        public int YPos
        {
            get { return yPos; }
            set { yPos = value; }
        }

        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        public int Height
        {
            get { return height; }
            set { height = value; }
        }
    }
}
