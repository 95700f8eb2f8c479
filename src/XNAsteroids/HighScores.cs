/*
 * Holds a fixed table of ten score and name pairs. A new table starts with every score at zero and
 * every name set to AAA.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace XNAsteroids
{
    [System.Serializable]
    public class HighScores
    {
        public struct ScoreAndInitial
        {
            public int score;
            public string name;
        }

        public ScoreAndInitial[] HiScores = new ScoreAndInitial[10];
        public HighScores()
        {
            for (int i = 0; i < 10; i++)
            {
                HiScores[i].score = 0;
                HiScores[i].name = "AAA";
            }
        }
    }
}
