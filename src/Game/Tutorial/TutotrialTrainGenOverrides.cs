/*
 * Serializable per-move lists of allowed colours and allowed swapper colours.
 */
using System;
using System.Collections.Generic;
namespace Game.Tutorial
{
    [Serializable]
    public class TutotrialTrainGenOverrides
    {
        public int moveNumber;
        public List<int> allowedColors;
        public List<int> allowedSwapperColors;
    }
}
