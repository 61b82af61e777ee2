/*
 * Talks to the Steam Web API through UnityWebRequest coroutines to keep a ranked Elo leaderboard
 * and to check player auth tickets. InitLeaderboard looks the board up by name and caches it in
 * currentLeaderBoard, which GetScoresFromLeaderboard and SetScoresOnLeaderboard both use and fill
 * on demand. UpdateScoresForPlayers runs the whole sequence after a match: refresh the board, read
 * both players' rows, compute Elo changes, write the new rows, then report the result to Unity
 * Analytics. Games played and won travel in each entry's detail data as eight bytes, written by
 * SetScoresOnLeaderboard and read back by GetScoresFromLeaderboard. The public methods that return
 * IEnumerator do nothing until they are run as coroutines or yielded from one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Analytics;

namespace WarpartySteamWebAPI
{
    public static class SteamWebConnect
    {
        #region private member variables
        /// <summary>
        /// Board found by the last successful InitLeaderboard; shared by all reads and writes, and
        /// null until a lookup succeeds.
        /// </summary>
        private static LeaderBoard currentLeaderBoard;

        //constants
        private const string key = "0";
        private const int appid = 0;
        /// <summary>
        /// Board name used when GetScoresFromLeaderboard or SetScoresOnLeaderboard finds nothing
        /// cached.
        /// </summary>
        private const string leaderboard = "leaderboard";
        private const string URL_FINDORCREATELEADERBOARD = "https://partner.steam-api.com/ISteamLeaderboards/FindOrCreateLeaderboard/v2/";        //Query to find or create leaderboard
        private const string URL_SETLEADERBOARDSCORE = "https://partner.steam-api.com/ISteamLeaderboards/SetLeaderboardScore/v1/";             //Query to set leaderboard score
        private const string URL_GETLEADERBOARDENTRIES = "https://partner.steam-api.com/ISteamLeaderboards/GetLeaderboardEntries/v1/";          //Query to request for leaderboard information
        private const string URL_AUTHENTICATEUSERTICKET = "https://api.steampowered.com/ISteamUserAuth/AuthenticateUserTicket/v1/";           //Query to check for banned users
        #endregion

        #region LeaderBoard helper classes

        /// <summary>
        /// Response shapes for JsonUtility, which matches JSON keys to public field names, so names
        /// and nesting here must match the service's JSON for values to be filled.
        /// </summary>
        [System.Serializable]
        public class LeaderBoardResult
        {
            public Result result;
        }

        [System.Serializable]
        public class Result
        {
            public int result;
            public LeaderBoard leaderboard;
        }

        [System.Serializable]
        public class LeaderBoard
        {
            public string leaderboardName;
            public string leaderBoardID;
            public int leaderBoardEntries;
            public string leaderBoardSortMethod;
            public string leaderBoardDisplayType;
            public bool onlytrustedwrites;
            public bool onlyfriendsreads;
        }

        //anti-cheat
        [System.Serializable]
        public class PlayerDataRequest
        {
            public PlayerData response;
        }

        [System.Serializable]
        public class PlayerData
        {
            /// <summary>
            /// Named to match the key that CheckUser swaps in for the response's params key.
            /// </summary>
            public PlayerdataExtract Playerdata;

        }

        [System.Serializable]
        public class PlayerdataExtract
        {
            public string result;
            public ulong steamid;
            public string ownersteamid;
            public bool vacbanned;
            public bool publisherbanned;
        }

        //our returns structures for result.
        [System.Serializable]
        public class LeaderBoardEntryRequestResult
        {
            public LeaderBoardEntryInformation leaderboardEntryInformation;
        }

        [System.Serializable]
        public class LeaderBoardEntryInformation
        {
            public int appID;
            public string leaderboardID;
            public LeaderBoardEntry[] leaderboardEntries;
            public int totalLeaderBoardEntryCount = 8;
        }

        [System.Serializable]
        public class LeaderBoardEntry
        {
            public ulong steamID;
            public int score;
            public int rank;
            public int ugcid;
            public string detailData;
        }

        //end of helper classes.

        //struct that pulls together leaderboard stats for export to game.
        public struct PlayerLeaderBoardStats
        {
            public ulong steamID;
            public int score;
            /// <summary>
            /// gamesPlayed and gamesWon are not leaderboard columns; they travel in the entry's
            /// detail data as two 4-byte integers.
            /// </summary>
            public int gamesPlayed;
            public int gamesWon;
        }

        #endregion

        #region LeaderBoard calls

        #region Init and get
        /// <summary>
        /// Posts the board name as a form and caches the returned board. On failure it only logs,
        /// leaving currentLeaderBoard as it was, which is null on the first call.
        /// </summary>
        public static IEnumerator InitLeaderboard(string leaderboardName)
        {
            Log("Initing leaderboard " + leaderboardName);

            //need this to disaply score info. We only have one leaderboard
            Dictionary<string, string> postData = new Dictionary<string, string>
            {
                ["key"] = key,
                ["appid"] = appid.ToString(),
                ["name"] = leaderboardName
            };

            var www = UnityWebRequest.Post(URL_FINDORCREATELEADERBOARD, postData);
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                LogError(www.error + " :: " + www.downloadHandler.text);
            }
            else
            {
                currentLeaderBoard = JsonUtility.FromJson<LeaderBoardResult>(www.downloadHandler.text).result.leaderboard;
            }
        }
        
        /// <summary>
        /// Get scores
        /// </summary>
        /// <param name="profileID">steam profileID</param>
        /// <param name="clBK">callback to return the score as a leaderboardStats type</param>
        /// <returns></returns>
        public static IEnumerator GetScoresFromLeaderboard(ulong profileID, System.Action<PlayerLeaderBoardStats> clBK)
        {
            // A read may trigger the lookup first; if that still fails, the coroutine ends without
            // invoking the callback, so callers that set flags inside the callback see them stay
            // unset.
            if (currentLeaderBoard == null) yield return InitLeaderboard(leaderboard);
            if (currentLeaderBoard == null)
            {
                LogError("Leaderboard unavailable, score read skipped for " + profileID);
                yield break;
            }

            Log("Attempting to Get score for " + profileID + " on leaderboard " + currentLeaderBoard.leaderboardName);

            string parameters = string.Empty;

            AddPostData(ref parameters, "key", key);
            AddPostData(ref parameters, "appid", appid.ToString());
            // With RequestAroundUser and a range of 0 to 0, the code takes the first returned
            // entry as the given user's own row.
            AddPostData(ref parameters, "rangestart", "0");
            AddPostData(ref parameters, "rangeend", "0");
            AddPostData(ref parameters, "steamid", profileID.ToString());
            AddPostData(ref parameters, "leaderboardid", currentLeaderBoard.leaderBoardID);
            AddPostData(ref parameters, "datarequest", "RequestAroundUser");

            // Parameters go into the query string exactly as AddPostData built them, without
            // escaping.
            string url = URL_GETLEADERBOARDENTRIES + "?" + parameters;

            var www = UnityWebRequest.Get(url);

            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                LogError(www.error + " :: " + www.downloadHandler.text);
            }
            else
            {
                Debug.LogError(www.downloadHandler.text);
                LeaderBoardEntryRequestResult result = JsonUtility.FromJson<LeaderBoardEntryRequestResult>(www.downloadHandler.text);
                Log("Score request complete: " + www.downloadHandler.text);

                // No entries means the user has no row yet, so the callback gets a starting score
                // of 1000 and zero games. A network or HTTP error skips the callback instead.
                if (result.leaderboardEntryInformation.leaderboardEntries.Length > 0)
                {
                    PlayerLeaderBoardStats leaderBoardStats = new PlayerLeaderBoardStats { steamID = profileID };
                    var entry = result.leaderboardEntryInformation.leaderboardEntries[0];
                    leaderBoardStats.score = entry.score;
                    var dt = entry.detailData;
                    // Detail data arrives as hex text and must decode to at least 8 bytes for the
                    // two reads below. Example: "0300000001000000" gives 3 games played and 1 won
                    // on a little-endian machine, the layout SetScoresOnLeaderboard writes.
                    byte[] ddt = StringToByteArray(dt);

                    leaderBoardStats.gamesPlayed = System.BitConverter.ToInt32(ddt, 0);
                    leaderBoardStats.gamesWon = System.BitConverter.ToInt32(ddt, 4);
                    if (clBK != null) clBK(leaderBoardStats);
                }
                else
                {
                    if (clBK != null) clBK(new PlayerLeaderBoardStats { steamID = profileID, score = 1000, gamesPlayed = 0, gamesWon = 0 });
                }
            }
        }
        #endregion

        #region update
        public static IEnumerator SetScoresOnLeaderboard(ulong profileID, int score,  int gamesPlayed, int gamesWon)
        {
            // Same lazy lookup as the read path, but here the write goes ahead even when the
            // lookup fails.
            if (currentLeaderBoard == null) yield return InitLeaderboard(leaderboard);

            // emergency fail safe. if initialisation fails, push to a default hardcoded leaderboard;
            if (currentLeaderBoard == null)
            {
                currentLeaderBoard = new LeaderBoard { leaderBoardID = "3021819" };
            }

            Log("Attempting to set score for " + profileID + " on leaderboard " + currentLeaderBoard.leaderboardName);


            var parameters = string.Empty;

            AddPostData(ref parameters, "key", key);
            AddPostData(ref parameters, "appid", appid.ToString());
            AddPostData(ref parameters, "leaderboardid", currentLeaderBoard.leaderBoardID);
            AddPostData(ref parameters, "steamid", profileID.ToString());
            AddPostData(ref parameters, "score", score.ToString());
            // ForceUpdate makes the service store this score even when it is lower than the
            // current one, so Elo losses are kept.
            AddPostData(ref parameters, "scoremethod", "ForceUpdate");

            // Packs the two counts into 8 bytes in machine order; BlockCopy counts in bytes, hence
            // Length times sizeof(int). Counts 3 and 1 become 03 00 00 00 01 00 00 00 on
            // little-endian, sent as %03%00%00%00%01%00%00%00.
            int[] details = { gamesPlayed, gamesWon };
            var byteResult = new byte[details.Length * sizeof(int)];
            System.Buffer.BlockCopy(details, 0, byteResult, 0, byteResult.Length);

            AddPostData(ref parameters, "details", EncodeByteArray(byteResult));

            string url = URL_SETLEADERBOARDSCORE;
            // Sent as a raw form body so the %XX escapes in details reach the server as written; a
            // form helper would escape the % signs again.
            var www = new UnityWebRequest(url, "POST");
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(parameters);
            www.uploadHandler = new UploadHandlerRaw(bodyRaw);
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");

            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                LogError(www.error + " :: " + www.downloadHandler.text);
            }
            else
            {
                Log("Score post request complete");
            }
        }
#endregion

        /// <summary>
        /// Game time is read before the first yield, so the network waits below do not add to it.
        /// </summary>
        public static IEnumerator UpdateScoresForPlayers(WarpartyPlayer winner, WarpartyPlayer loser)
        {
            PlayerLeaderBoardStats winnerStats = new PlayerLeaderBoardStats { steamID = winner != null ? winner.steamProfileID : 0 };
            PlayerLeaderBoardStats loserStats = new PlayerLeaderBoardStats { steamID = loser != null ? loser.steamProfileID : 0 };
            // Each flag turns true only when its read's callback fires, that is when the request
            // succeeded; otherwise that player's stats keep a score of 0.
            bool winnerRead = false;
            bool loserRead = false;


            int gameTimeAtCompletion = WarpartyPUNGameSettingsManager.Instance.GetCurrentGameTime();

            //initialise boards 
            yield return InitLeaderboard(leaderboard);

            //Get the current leaderboard scores async
            yield return GetScoresFromLeaderboard(winnerStats.steamID, stats => { winnerStats = stats; winnerRead = true; });
            yield return GetScoresFromLeaderboard(loserStats.steamID, stats => { loserStats = stats; loserRead = true; });

            //calculate new scores
            int scoreChangeWinner = EloHelper.CalculateScoreChange(true, winnerStats.score, loserStats.score);
            // EloHelper gets the outcome, the player's own score and the opponent's score, both
            // taken before either write.
            int scoreChangeLoser = EloHelper.CalculateScoreChange(false, loserStats.score, winnerStats.score);

            // A ranked player losing to an unranked one loses at most 5 points: a change of -12
            // becomes -5, while -3 is kept.
            if (loser.PlayingRanked && !winner.PlayingRanked && scoreChangeLoser < -5) scoreChangeLoser = -5;

            //if loser and winner used the different server leaderboards, only one of the submissions will be made.
            if (winner.PlayingRanked && winnerRead && loserRead)
                yield return SetScoresOnLeaderboard(winnerStats.steamID,
                    winnerStats.score + scoreChangeWinner,
                    winnerStats.gamesPlayed + 1, winnerStats.gamesWon + 1);

            // Both writes need both reads, so a failed read never stores a score computed from a
            // default of 0. The winner adds a game and a win, the loser only a game. The
            // GameResult event after this reports the pre-match scores and is sent even when no
            // write happened.
            if (loser.PlayingRanked && winnerRead && loserRead)
                yield return SetScoresOnLeaderboard(loserStats.steamID,
                    loserStats.score + scoreChangeLoser,
                    loserStats.gamesPlayed + 1, loserStats.gamesWon);

            //unity event
            AnalyticsEvent.Custom("GameResult", new Dictionary<string, object>
            {
                {"Winner", winner.GetFactionType()},
                {"Loser", loser.GetFactionType()},
                {"Winner_Elo", winnerStats.score},
                {"Loser_Elo", loserStats.score},
                {"time_Game", gameTimeAtCompletion},
                {"Version", Application.version},
            });
        }
        #endregion

        #region UserValidation

        /// <summary>
        /// Authenticates a session ticket; the callback gets true only when the service answers OK
        /// and reports neither a VAC nor a publisher ban. A failed request or an unusable reply
        /// gives false.
        /// </summary>
        public static IEnumerator CheckUser(string ticket, System.Action<bool> callBack)
        {
            Log("Checking User");

            string parameters = string.Empty;

            AddPostData(ref parameters, "key", key);
            AddPostData(ref parameters, "appid", appid.ToString());
            AddPostData(ref parameters, "ticket", ticket);

            // The ticket goes into the query string without escaping.
            string url = URL_AUTHENTICATEUSERTICKET + "?" + parameters;
            var www = new UnityWebRequest(url, "GET");
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");

            Debug.Log(URL_AUTHENTICATEUSERTICKET);
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                LogError(www.error + " :: " + www.downloadHandler.text);
                // This early exit skips the final "Validation is done" log.
                if (callBack != null) callBack(false);
                yield break;
            }
            else
            {
                var json = www.downloadHandler.text;
                // AuthenticateUserTicket returns a type with params as the response header. 
                // As JsonUtility requires a type and you can't have a field called params, it is switched with another temp name.
                json = json.Replace("params", "Playerdata");

                // The Replace above changes every occurrence of the text params in the reply, not
                // only the key.
                PlayerDataRequest dataRequest = JsonUtility.FromJson<PlayerDataRequest>(json);

                if (dataRequest == null
                    || dataRequest.response == null
                    || dataRequest.response.Playerdata == null
                    || dataRequest.response.Playerdata.result != "OK")
                {
                    if (callBack != null) callBack(false);
                }
                else if (dataRequest.response.Playerdata.publisherbanned
                    || dataRequest.response.Playerdata.vacbanned)
                {
                    if (callBack != null) callBack(false);
                }
                else
                {
                    if (callBack != null) callBack(true);
                }
            }

            Log("Validation is done");
        }
#endregion

        /// <summary>
        /// Appends key=value with &amp; before every pair but the first: starting from empty, (a,
        /// 1) then (b, 2) give a=1&amp;b=2. Nothing is URL-escaped, and a null value throws on
        /// ToString.
        /// </summary>
        public static void AddPostData(ref string data, string key, object value)
        {
            if (data != string.Empty)
            {
                data += '&';
            }

            data += key + "=" + value.ToString();
        }

        /// <summary>
        /// The detailData parameter is a freeform way to send data along with a leaderboard score. 
        /// Only valid bytes are escaped, so all bytes between %00 and %FF are acceptable. 
        /// So if you post %12 on its own it'll get to the C++ server fine. 
        /// If you post % on its own it'll fail because the webserver doesn't understand how to escape the data (it'll get "hex digit expected.").
        /// 
        /// Looking at the code it looks like it'll wait till you finish the parameters, then if it failed it'll append your string.
        ///  You should be able to get your post data by looking at Response.Output in the webserver. 
        ///  Likely it'll be the HTML data saying "invalid vector index, please evalute array_size..." or something similar.
        /// </summary>
        /// <returns></returns>
        private static string EncodeByteArray(byte[] array)
        {
            // BitConverter gives upper-case hex pairs joined by dashes; turning each dash into %
            // and adding a leading % escapes every byte, so {0x0A, 0xFF} becomes %0A%FF.
            return '%' + System.BitConverter.ToString(array).Replace('-', '%').ToUpper();
        }

        private static string GetHexString(byte[] array)
        {
            return System.BitConverter.ToString(array).Replace("-", string.Empty);
        }

        private static byte[] StringToByteArray(string hex)
        {
            // Reads two hex digits per byte, so "0AFF" gives {0x0A, 0xFF}; an odd length makes the
            // last Substring run past the end and throw.
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = System.Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }

        private static void LogError(string message)
        {
            // The prefix marks messages from this class in the Unity console; Log below uses the
            // same one.
            Debug.LogError("[Steam Web Connect] " + message);
        }

        private static void Log(string message)
        {
            Debug.Log("[Steam Web Connect] " + message);
        }
    }
}
