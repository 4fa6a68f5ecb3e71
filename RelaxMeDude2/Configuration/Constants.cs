/*
 * Holds app-wide constants: integer codes for alarm and music requests, notification ids and
 * action kinds, plus notification, share, ad and subscription strings.
 */
namespace RelaxMeDude2.Configuration
{
    public class Constants
    {
        /// <summary>
        /// The int constants run from 0 through 12 with no value repeated, so no request code or
        /// notification id here matches another; keep new values distinct.
        /// </summary>
        public const int ALARM_WAKE_REQUEST_CODE = 0;
        public const int ALARM_SLEEP_REQUEST_CODE = 1;
        public const int ALARM_NOTIFICATION_ID = 2;
        public const int ALARM_SNOOZE_ID= 3;
        public const int PLAYPAUSE_MUSIC_NOTIFICATION_REQUEST_CODE = 4;
        public const int STOP_MUSIC_NOTIFICATION_REQUEST_CODE = 5;
        public const int MUSIC_NOTIFICATION_ID = 6;
        /// <summary>
        /// These ACTION_ ints are separate from the ActionType and ActionSource enums, whose
        /// members keep their own default values starting at zero.
        /// </summary>
        public const int ACTION_TYPE_CLOSING_NOTIFICATION = 7;
        public const int ACTION_TYPE_CLOSING_APP = 8;
        public const int ACTION_TYPE_ONGOING = 9;
        public const int ACTION_SOURCE_UI = 10;
        public const int ACTION_SOURCE_NOTIFICATION = 11;
        public const int ACTION_TYPE_OPENING_APP = 12; 
        public const string NOTIFICATION_TEXT = "Relaxing Sounds for Sleep.";
        public const string SHARE_TEXT = "Are You Struggling with #Insomnia, #Anxiety, #Stress & #Sleep Disorder? #Relaxing #Sounds for Sleeping is Best App for You. Download Now for Free Google Play Store https://download.example/android & Apple App Store https://download.example/ios";
        public const string ADS_ID = "YOUR_AD_UNIT_ID";
        public const string WEEKLY_SUBSCRIPTION_ID = "com.sleep.sound.weekly";
        public const string MONTHLY_SUBSCRIPTION_ID = "com.sleep.sound.monthly";
        public const string YEARLY_SUBSCRIPTION_ID = "com.sleep.sound.yearly";

    }
}
