/*
 * Holds one Facebook or PlayFab user: id and names, a profile sprite, house data and score
 * highlights. Constructors that take parsed JSON chain down to the id-and-names constructor. Every
 * constructor calls Init, which sets profilePic from StaticGameData.GetFakeFBPic(0,0). That
 * picture stays until CacheProfilePic downloads the user's picture and raises OnProfileUpdated.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using Facebook.MiniJSON;
using Game;

namespace App
{
    public class FacebookUserInfo
    {
        public string playfabId;

        /// <summary>
        /// -1 means there is no Facebook id; the PlayFab constructor leaves it at that value.
        /// </summary>
        long id = -1;
        public string firstName;
        public string lastName;
        public Sprite profilePic;

        public bool favourite;
        
        private HouseData houseInfo;
        public HouseData HouseInfo { set { houseInfo = value; } get { return houseInfo; } }

        public UnityAction OnProfileUpdated;
        
        public ScoreHighlight basicProgress;
        public class ScoreHighlight
        {
           public List<int> levelHighScores;
           public List<int> levelStars;

           public ScoreHighlight()
           {
               levelHighScores = new List<int>();
               levelStars = new List<int>();   
           }
        }

       

        public FacebookUserInfo()
        {
            Init();
        }

        /// <summary>
        /// A value that is not a Dictionary&lt;string, object&gt; becomes null and fails with
        /// NullReferenceException when its keys are read. Each chained level calls Init again.
        /// </summary>
        public FacebookUserInfo( object JSONObject ) : this( JSONObject as Dictionary<string, object> )
        {
            Init();
        } 

        /// <summary>
        /// A missing id, first_name or last_name key throws KeyNotFoundException, and a non-numeric
        /// id makes long.Parse fail.
        /// </summary>
        public FacebookUserInfo( Dictionary<string, object> parsedJSONObject ) : this ( long.Parse( parsedJSONObject[ "id" ].ToString() ), parsedJSONObject[ "first_name" ].ToString(), parsedJSONObject[ "last_name" ].ToString() )
        {
            Init();
        }

        public FacebookUserInfo( long id, string firstName, string lastName )
        {
            this.id = id;
            this.firstName = firstName;
            this.lastName = lastName;
            Init();
        }

        public FacebookUserInfo( string id, string firstName, string lastName )
        {
            this.playfabId = id;
            this.firstName = firstName;
            this.lastName = lastName;
            Init();
        }

        /// <summary>
        /// Only the picture is reset, unless resetId is true, which also sets id back to -1.
        /// </summary>
        public void Init( bool resetId = false )
        {
                profilePic = StaticGameData.GetFakeFBPic(0,0);

            if ( resetId )
            {
                id = -1;
            }
           
        }

        public string FullName
        {
            get
            {
                // Both names are needed: a first name with a null last name yields an empty
                // string.
                if ( firstName != null && lastName != null )
                {
                    return firstName + " " + lastName;
                }
                return string.Empty;
            }
        }

        public long ID
        {
            get
            {
                return id;
            }
        }

        public void CacheProfilePic()
        {
            // The request is for 128 by 128 pixels. On failure nothing happens and the current
            // picture stays.
            FacebookController.GetUserPicture( id, 128, 128,
                ( sprite ) =>
                {
                    profilePic = sprite;
                    Debug.Log( "user " + ID + " profile picture updated" );
                    if ( OnProfileUpdated != null )
                    {
                        OnProfileUpdated();
                    }
                }, () =>
                {
                } );
        }
    }
}
