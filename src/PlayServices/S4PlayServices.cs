using UnityEngine;

namespace PlayServices
{
    public static class S4PlayServiceFactory
    {
        public static IS4PlayServices Create()
        {
            #if UNITY_ANDROID
            return new S4PlayServiceAndroid();
            #elif UNITY_IPHONE
            return new S4PlayServiceIOS();
            #else
            return null;
            #endif
        }

        public static bool IsSupported()
        {
            return true;
        }
    }

    public class S4PlayServiceAndroid : IS4PlayServices
    {
        const string LEADERBOARD_CLASSIC = "leaderboard_classic";

        bool m_connected;

        public S4PlayServiceAndroid()
        {
            GooglePlayConnection.instance.addEventListener("player_connected", OnConnected);
            if (CGame.Instance.Settings.GameCenterAuthed)
                init();
        }

        private void OnConnected()
        {
            EX.Misc.LogError("playservice connected");
            m_connected = true;
            CGame.Instance.Analytics.Track("gamecenter-auth", "platform", "android", "first", !CGame.Instance.Settings.GameCenterAuthed);
            CGame.Instance.Settings.GameCenterAuthed = true;
        }

        private void init()
        {
            GooglePlayConnection.instance.connect();
        }

        // LEADERBOARD
        public void AutoSubmitScore(int _bestScore)
        {
            GooglePlayManager.instance.submitScore(LEADERBOARD_CLASSIC, _bestScore);
        }

        public void OpenLeaderboard(int _bestScore)
        {
            if (!m_connected) 
                init();
            else if (m_connected)
            {
                if (_bestScore < int.MaxValue)
                    AutoSubmitScore(_bestScore);

                GooglePlayManager.instance.showLeaderBoard(LEADERBOARD_CLASSIC);
            }
        }
    }

    public class S4PlayServiceDummy : IS4PlayServices
    {
        public S4PlayServiceDummy()
        {
        }

        public void AutoSubmitScore(int _bestScore)
        {
            EX.Misc.Log("SUBMIT_SCORE: "+_bestScore);
        }

        public void OpenLeaderboard(int _bestScore)
        {
            EX.Misc.Log("OPEN_LEADERBOARD: ");
        }
    }

    public class S4PlayServiceIOS : IS4PlayServices
    {
        bool m_authenticated;

        public S4PlayServiceIOS()
        {
            GameCenterManager.dispatcher.addEventListener("game_center_player_authenticated", _cEvent => {
                CGame.Instance.Analytics.Track("gamecenter-auth", 	"platform", "ios", "first", !CGame.Instance.Settings.GameCenterAuthed, "id", GameCenterManager.player.playerId, "name", GameCenterManager.player.displayName);
                m_authenticated = true;
                CGame.Instance.Settings.GameCenterAuthed = true;
            });
            GameCenterManager.dispatcher.addEventListener("game_center_player_authentification_failed", _cEvent => {
                Debug.LogWarning("GAME_CENTER_PLAYER_AUTHENTIFICATION_FAILED");
            });
            if (CGame.Instance.Settings.GameCenterAuthed)
                GameCenterManager.init();
        }

        // LEADERBOARD
        static readonly string[] Leaderboards = new string[]{"leaderboard_ai_classic"};

        public void AutoSubmitScore(int _bestScore)
        {
            if (m_authenticated)
                GameCenterManager.reportScore(_bestScore, Leaderboards[0]);
            else
                GameCenterManager.init();
        }

        public void OpenLeaderboard(int _bestScore)
        {
            if (!m_authenticated)
                GameCenterManager.init();
            else
            {
                if (_bestScore < int.MaxValue)
                    AutoSubmitScore(_bestScore);

                GameCenterManager.showLeaderBoard(Leaderboards[0]);
            }
        }
    }

}
