using System;
using System.Collections.Generic;
using System.Threading;
using Sce.PlayStation.Core.Services;
using Sce.PlayStation.HighLevel.JsonHelper;
using aldeTor;
using GamePlay;

namespace Highscores
{
    /// <summary>
    /// Bridges game threads and the network: callers queue work via RequestRefresh and UpdateScore,
    /// and Go polls on its own loop, sending at most one refresh and one score submission at a
    /// time.
    /// </summary>
    public class PSM_ScoreboardInterface
    {
        // There are 2 levels of requests:
        // 1. Authenticated means that you are online, you have an account,
        //     and you have gotten a ticket to use online services.
        //     This will have to be triggered before you can use 
        //     services such as scoreboard.
        // 2. Connected
        //    Means that we are ready to start using services.
        public bool connected { get; private set; }
        public bool authed { get; private set; }
        public string error { get; private set; }

        /// <summary>
        /// Set only by SubmitRefresh and read by OnGetScoreboard to decide which table receives the
        /// reply, so it must not change while refresh_pending is true.
        /// </summary>
        public GamePlay.PlayMode refresh_mode;
        public bool refresh_request;
        public bool refresh_pending;
        public string psn_userid;
        /// <summary>
        /// True means a refresh was asked for but not yet handed to SubmitRefresh; cleared only
        /// when SubmitRefresh accepts it.
        /// </summary>
        private Dictionary<PlayMode, bool> update_requested;
        private Dictionary<PlayMode,ScoreSubmission> score_submissions;

        // These are the PSM unique token identifiers for each of 
        // our high score tables.
        private Dictionary<PlayMode, PSM_Scoreboard> psm_scoreboards;

        //-------------------------
        // Application token used to initialize and access the scoreboard service.
        static string appToken = "YOUR_APP_TOKEN";

        // This is the data that is parsed from the scoreboard returns; each callback thread has
        // its own, so a refresh and a score submission answered at once don't overwrite each other.
        [ThreadStatic]
        static NetworkResponseData scoreboardData;

        /// <summary>
        /// Modes polled by Go. Every mode listed here needs entries in psm_scoreboards,
        /// update_requested and score_submissions, or the dictionary lookups in Go throw.
        /// RescueRelish, SoulSuccor, MaximaMash and Practice have no board.
        /// </summary>
        static PlayMode[] modes = {PlayMode.ActionRecipe,
                            PlayMode.AdventureMix,
                            PlayMode.BossBlend,
                            PlayMode.DarkRoast,
                            PlayMode.WeakSauce};


        public PSM_ScoreboardInterface()
        {
            psm_scoreboards = new Dictionary<PlayMode, PSM_Scoreboard>();
            update_requested = new Dictionary<PlayMode, bool>();
            // Each key here must match an entry in modes; a mode added to one list and not the
            // other fails on lookup.
            psm_scoreboards[PlayMode.ActionRecipe] = new PSM_Scoreboard("YOUR_SCOREBOARD_TOKEN_ACTION_RECIPE");
            psm_scoreboards[PlayMode.AdventureMix] = new PSM_Scoreboard("YOUR_SCOREBOARD_TOKEN_ADVENTURE_MIX");
            psm_scoreboards[PlayMode.BossBlend   ] = new PSM_Scoreboard("YOUR_SCOREBOARD_TOKEN_BOSS_BLEND");
            psm_scoreboards[PlayMode.DarkRoast   ] = new PSM_Scoreboard("YOUR_SCOREBOARD_TOKEN_DARK_ROAST");
            psm_scoreboards[PlayMode.WeakSauce   ] = new PSM_Scoreboard("YOUR_SCOREBOARD_TOKEN_WEAK_SAUCE");

            score_submissions = new Dictionary<PlayMode, ScoreSubmission>();
            foreach (PlayMode m in modes)
            {
                update_requested[m] = false;
                score_submissions[m] = new ScoreSubmission();
            }

            error = "";
        }

        public bool submit_request;
        public bool submit_pending;
        public PlayMode submit_mode;

        // Scoreboard network authentication can take a while depending
        // on the network connection; the scoreboard service can only be used
        // after the initial network connection.
        public int submit_score = -1;

        /// <summary>
        /// Asks for an auth ticket and records whether one was granted. A false result leaves
        /// authed false; this method never retries.
        /// </summary>
        public bool DoNetworkAuth()
        {
            Engine.DebugConsoleWriteLine("DoNetworkAuth()");
            NetworkState ret = Network.AuthGetTicket();
            Engine.DebugConsoleWriteLine("Auth ticket state returns " + ret.ToString());
            // The Authenticated state means that the requested ticket data has been 
            // retrieved successfully and that the ticket can be used.
            if (ret == NetworkState.Authenticated)
            {
                authed = true;
            }
            else
            {
                authed = false;
            }

            return authed;
        }

        /// <summary>
        /// JsonHelper must be initialized before any request is built. The network is started with
        /// the ActionRecipe token only, while the other boards are addressed per request by their
        /// own tokens.
        /// </summary>
        public void Init()
        {
            //----------------------------------
            // We need to initialize the JSON helper before using the scoreboard service
            JsonHelper.Initialize(appToken);
            // Initialize the network with a scoreboard token.
            Network.Initialize(psm_scoreboards[PlayMode.ActionRecipe].scoreboardToken);

            DoNetworkAuth();


        }

        public void RequestRefresh(PlayMode mode)
        {
            update_requested[mode] = true;
        }

        /// <summary>
        /// True while a refresh for this mode is queued or in flight, so callers can hold off
        /// reading the table until it lands.
        /// </summary>
        public bool CheckRefreshing(PlayMode mode)
        {
            if (update_requested[mode] == true) 
            { 
                return true; 
            }
            else if (refresh_mode == mode && refresh_pending == true) 
            { 
                return true; 
            }
            
            return false;
        }

        /// <summary>
        /// Only one refresh can be in flight. A refusal leaves update_requested set, so Go retries
        /// on its next pass.
        /// </summary>
        private bool SubmitRefresh(PlayMode mode)
        {
            if (refresh_pending)
                return false;

            refresh_mode = mode;
            refresh_pending = true;
            refresh_request = true;

            return true;
        }

        /// <summary>
        /// Keeps the best score seen for the mode, so a lower score never replaces a higher pending
        /// one. Always returns true.
        /// </summary>
        public bool UpdateScore(PlayMode mode, int score)
        {
            if (score > score_submissions[mode].score)
                score_submissions[mode].score = score;

            return true;
        }

        /// <summary>
        /// Refused while a submission is pending. Go calls this again each pass while
        /// needs_submitting is true, so the score is retried after the pending one clears.
        /// </summary>
        private bool SubmitScore(PlayMode mode, int score)
        {
            if (submit_pending)
                return false;

            submit_mode = mode;
            submit_request = true;
            submit_pending = true;
            submit_score = score;

            return true;
        }

        /// <summary>
        /// Blocking poll loop that never returns, so it must run on its own thread. Each pass
        /// queues work first, then tracks connection changes, then sends, then sleeps 1s, so a
        /// request can wait up to about a second.
        /// </summary>
        public void Go()
        {
            NetworkState last_network_state = 0;

            while (true)
            {
                // first pass to check for pending submissions
                foreach (PlayMode mode in modes)
                {
                    if (update_requested[mode] == true)
                    {
                        // Clear the request only once it was accepted, so a refusal keeps it
                        // queued.
                        if (SubmitRefresh(mode))
                            update_requested[mode] = false;
                    }

                    if (score_submissions[mode].needs_submitting() == true)
                    {
                        SubmitScore(mode, score_submissions[mode].score);
                    }
                }

                if (Network.State != last_network_state)
                { 
                    Engine.DebugConsoleWriteLine("Network State changed to: " + Network.State.ToString());
                }
                last_network_state = Network.State;

                // second pass to process them
                if (Network.State != NetworkState.Connected && connected == true)
                {
                    // Losing the connection also drops authed; requests stay flagged and are sent
                    // after reconnecting.
                    connected = false;
                    authed = false;
                    Engine.DebugConsoleWriteLine("Disconnected.");
                }
                else if (Network.State == NetworkState.Connected && connected == false)
                {
                    connected = true;
                    Engine.DebugConsoleWriteLine("Connected.");

                }

                if (connected == true)
                {
                    // The request flags are cleared whether or not the send goes out; the pending
                    // flags stay set until the callback runs.
                    if (refresh_request == true)
                    {
                        Engine.DebugConsoleWriteLine("refresh requested");
                        SendGetScoreboard(refresh_mode);
                        refresh_request = false;

                    }
                    if (submit_request == true)
                    {
                        SendSetScore(submit_mode, submit_score);
                        submit_request = false;
                    }
                }

                // 1s polling delay
                Thread.Sleep(1000);
            }
        }

        void SendGetScoreboard(PlayMode mode)
        {
            PSM_Scoreboard scoreboard = psm_scoreboards[mode];
            Engine.DebugConsoleWriteLine("SendGetScoreboard()\n");

            // When not connected nothing is sent and refresh_pending stays true, which blocks
            // later refreshes until a reply clears it.
            if (Network.State != NetworkState.Connected)
            {
            }
            else
            {
                // create data for scoreboard request
                NetworkGetRequestData requestGetData = new NetworkGetRequestData();
                requestGetData.serviceType = NetworkServiceType.Scoreboard;
                requestGetData.scoreboardTokens = new string[] { scoreboard.scoreboardToken };
                requestGetData.scoreboardTypes = new NetworkScoreboardType[] { NetworkScoreboardType.Completion };
                // Asks for at most 100 entries, so local tables receive no more ranks than that.
                requestGetData.limit = 100;
                Engine.DebugConsoleWriteLine("new DataRequest()\n");


                // create DataRequest from request data
                NetworkRequest request = JsonHelper.CreateRequest(requestGetData);



                // execute DataRequest with callback
                Engine.DebugConsoleWriteLine("Begining scoreboard reqeust!");
                request.BeginGetResponse(OnGetScoreboard);
                Engine.DebugConsoleWriteLine("Did scoreboard reqeust!");

                

            }

        }

        /// <summary>
        /// Runs on the network callback thread, not on Go's thread. Every exit path must clear
        /// refresh_pending, or no further refresh is ever accepted.
        /// </summary>
        public void OnGetScoreboard(IAsyncResult rs)
        {

            // received data successfully
            Engine.DebugConsoleWriteLine("OnGetScoreboard()\n");

            Engine.DebugConsoleWriteLine("Start Parse scoreboard result!");

            var request = rs.AsyncState as NetworkRequest;
            NetworkResponse response;
            try
            {
                response = request.EndGetResponse(rs);
            }
            catch (Exception e)
            {
                Engine.DebugConsoleWriteLine("Error: " + e.Message);
                refresh_pending = false;
                return;
            }
            var streamReader = response.GetStreamReader();

            string streamReaderResultToString = streamReader.ReadToEnd();

            // if we got a string response, parse it
            if (String.IsNullOrEmpty(streamReaderResultToString) == true)
            {
                Engine.DebugConsoleWriteLine("Error: Empty reply!");
                refresh_pending = false;
                return;

            }

            scoreboardData = JsonHelper.Parse(streamReaderResultToString);


            Engine.DebugConsoleWriteLine("end Parse scoreboard result!");



            streamReader.Close();
            streamReader.Dispose();
            response.Dispose();
            request.Dispose();
            Engine.DebugConsoleWriteLine("requests disposed!");

            // A service error is kept in error and leaves the local table unchanged.
            if (!string.IsNullOrEmpty(scoreboardData.error))
            {
                Engine.DebugConsoleWriteLine("Error: " + scoreboardData.error);
                refresh_pending = false;
                error = scoreboardData.error;
                return;
            }

            error = "";
            psn_userid = scoreboardData.username;
            Engine.DebugConsoleWriteLine("we are:" + psn_userid);

            // The scoreboard data is modelled as nested dictionaries, 
            // where the outermost dictionary is the scoreboard token, the second level 
            // dictionary is the scoreboard type, and the third level is the 
            // scoreboard data element as a list of ScoreData objects
            PlayMode table = this.refresh_mode;
            Dictionary<string, Dictionary<string, List<NetworkResponseData.ScoreData>>> scoreboards = scoreboardData.scoreboard;
            Engine.DebugConsoleWriteLine("scoreboards");
            foreach (KeyValuePair<string, Dictionary<string, List<NetworkResponseData.ScoreData>>> itr1 in scoreboards)
            {
                Engine.DebugConsoleWriteLine(itr1.Key);
            }

            Dictionary<string, List<NetworkResponseData.ScoreData>> scoreboard;
            List<NetworkResponseData.ScoreData> scoreDataList = null;

            Engine.DebugConsoleWriteLine("scoreboard");

            // A reply with no entry for this token leaves the local table unchanged.
            if (scoreboards.TryGetValue(psm_scoreboards[table].scoreboardToken, out scoreboard) == false)
            {
                Engine.DebugConsoleWriteLine("Error: No scoreboard in reply!");
                refresh_pending = false;
                return;
            }

            foreach (KeyValuePair<string, List<NetworkResponseData.ScoreData>> itr2 in scoreboard)
            {
                string itr_string = itr2.Key;
                scoreDataList = itr2.Value;
                // Type keys are expected to be numeric strings; a non-numeric key throws here.
                int itr_int = System.Convert.ToInt32(itr_string);

                Engine.DebugConsoleWriteLine(itr_string + " Scoreboard");

                int i = 0;
                int total = scoreDataList.Count;
                for (i = 0; i < total; i++)
                {
                    NetworkResponseData.ScoreData sdata;
                    sdata = scoreDataList[i];
                    Engine.DebugConsoleWrite("" + i + ". " + sdata.user + "   " + sdata.score);
                    // Ranks are copied by position, starting at 0, as the service ordered them.
                    psm_scoreboards[table].SetScore(i, sdata.user, System.Convert.ToInt32(sdata.score));

                    //check to see if it's us.
                    if (sdata.user.Equals(psn_userid))
                    {
                        int score = System.Convert.ToInt32(sdata.score);
                        // confirmed_score only rises here, so a stale server entry cannot lower a
                        // score already confirmed.
                        if (score > score_submissions[table].confirmed_score)
                            score_submissions[table].confirmed_score = score;
                    }
                }

                // Stamping the time lets CheckScoreboardUpdateReady see fresh data once it is
                // newer than last_push.
                psm_scoreboards[table].last_update = DateTime.Now;

            }

            refresh_pending = false;

        }

        public void SendSetScore(PlayMode mode, int val)
        {
            string score = val.ToString();
            Engine.DebugConsoleWriteLine("Setting score to " + score);
            // When not connected this returns early and submit_pending stays set, which blocks
            // further submissions.
            if (Network.State != NetworkState.Connected)
            {
                return;
            }

            PSM_Scoreboard scoreboard = psm_scoreboards[mode];

            // create data for scoreboard request
            NetworkSetRequestData requestSetData = new NetworkSetRequestData();

            //The scoreboard set request consists of the following required fields:

            //scoreboardToken - Token identifier for the given scoreboard, associated with the application token used in initialization
            //score - A string representation of a valid 32-bit signed integer type
            requestSetData.scoreboardToken = scoreboard.scoreboardToken;
            // The service expects a string form of a signed 32-bit integer, which int.ToString
            // gives.
            requestSetData.score = score;

            // create DataRequest from request data
            NetworkRequest request = JsonHelper.CreateRequest(requestSetData);
            // execute DataRequest with callback
            request.BeginGetResponse(this.OnSetScore);

        }

        /// <summary>
        /// Runs on the network callback thread. The pending state is captured and cleared before
        /// checking for an error, so both success and failure free the slot for the next
        /// submission.
        /// </summary>
        public void OnSetScore(IAsyncResult rs)
        {
            Engine.DebugConsoleWriteLine("OnSetScore()");

            var request = rs.AsyncState as NetworkRequest;
            NetworkResponse response;
            try
            {
                response = request.EndGetResponse(rs);
            }
            catch (Exception e)
            {
                Engine.DebugConsoleWriteLine("Error: " + e.Message);
                submit_score = -1;
                submit_pending = false;
                return;
            }
            var streamReader = response.GetStreamReader();

            string result = streamReader.ReadToEnd();
            streamReader.Dispose();
            response.Dispose();
            request.Dispose();

            if (String.IsNullOrEmpty(result) == true)
            {
                Engine.DebugConsoleWriteLine("Error: Empty reply!");
                submit_score = -1;
                submit_pending = false;
                return;

            }

            Engine.DebugConsoleWriteLine(result);

            scoreboardData = JsonHelper.Parse(result);

            int submitted_score = submit_score;
            PlayMode submitted_mode = submit_mode;
            submit_score = -1;
            submit_pending = false;

            if (!string.IsNullOrEmpty(scoreboardData.error))
            {
                Engine.DebugConsoleWriteLine("Error: " + scoreboardData.error);
                error = scoreboardData.error;
                return;
            }

            error = "";
            // Marks the submitted score as confirmed, which stops it being sent again.
            score_submissions[submitted_mode].confirmed_score = submitted_score;
        }

        public bool CheckScoreboardUpdateReady(PlayMode mode)
        {
            PSM_Scoreboard scoreboard;

            if (psm_scoreboards.TryGetValue(mode, out scoreboard) == false)
                return false;

            // Ready only when data fetched after the last push exists; equal times mean nothing
            // new.
            if (scoreboard.last_update.CompareTo(scoreboard.last_push) > 0)
            {
                Engine.DebugConsoleWriteLine(mode.ToString() + " Update is ready!");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies the fetched ranks into the local table and stamps it with the fetch time. Returns
        /// false for a mode with no board.
        /// </summary>
        public bool PushScoreboard(PlayMode mode, HighscoreTable dest)
        {
            PSM_Scoreboard scoreboard;
            bool result;

            result = psm_scoreboards.TryGetValue(mode, out scoreboard);
            if (result == false)
                return false;

            scoreboard.Push(dest);
            dest.last_update = scoreboard.last_update;


            Engine.DebugConsoleWriteLine("PSN Scoreboard " + mode.ToString() + " Pushed.");

            return true;
        }
    }
}
