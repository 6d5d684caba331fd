/*
 * Holds one A/B test's settings and places the player in a group. A random number from 0.1 to 100
 * is drawn once per instance and cached. IsInTest compares that number with Percent, and GroupID
 * maps it to a group unless SelectedGroup forces one. Group 1 stands for players outside the test.
 */
using System.Collections.Generic;
using Garnodor.Editor;
using UnityEngine;

namespace Garnodor.Analytics
{
    [System.Serializable]
    public class ABTest
    {
        public float Percent { get; set; }
        public string Name { get; set; }
        public int GroupCount { get; set; }
        public List<ABTestGroupInfo> Groups { get; set; }

        private float RandomNumber
        {
            get
            {
                // Zero means not drawn yet. Random.Range here never returns below 0.1, so the
                // first draw is kept for the instance's lifetime.
                if (randomNumberCache > 0f)
                    return randomNumberCache;

                randomNumberCache = Random.Range(0.1f, 100f);

                return randomNumberCache;
            }
        }

        private float randomNumberCache;
        /// <summary>
        /// The value -1 means no forced group; any other value is returned by GroupID as is.
        /// </summary>
        private int customGroupID = -1;

        public int SelectedGroup
        {
            get
            {
                if (customGroupID == -1)
                    return -1;

                return customGroupID;
            }
            set
            {
                customGroupID = value;
            }
        }

        public int GroupID
        {
            get
            {
                if (SelectedGroup != -1)
                    return SelectedGroup;

                if (!IsInTest)
                    return 1;

                // The players in the test are split evenly over groups 2..GroupCount. Example:
                // Percent 30 with GroupCount 4 gives 3 slices of 10.
                int dividedValue = GroupCount - 1;
                // Example: Percent 30, GroupCount 4 and number 12.5 give slice 10, so i = 2
                // matches [10, 20] and the player is in group 3. With GroupCount 1 the loop never
                // runs, and group 1 is returned.
                float slice = Percent / dividedValue;

                for (int i = 1; i <= dividedValue; i++)
                {
                    // Slice i covers [(i-1)*slice, i*slice] and maps to group i+1, leaving
                    // group 1 for players outside the test.
                    if ((((i - 1) * slice) <= RandomNumber) && (i * slice) >= RandomNumber)
                    {
                        return i + 1;
                    }
                }


                return 1;
            }
        }

        public bool IsInTest
        {
            get
            {
                if (RandomNumber <= Percent)
                    return true;
                else
                    return false;
            }
        }
    }

}
