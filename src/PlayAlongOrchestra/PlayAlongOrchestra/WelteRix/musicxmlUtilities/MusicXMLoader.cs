/*
 * Sets the show and playMode flags on the score parts of a parsed MusicXML score. Miscellaneous
 * identification fields named MusicXMLConstants.HIDE_SHOW_FIELD pick out particular parts through
 * MusicXMLDataReader.getPartInHeader. updateShowParts and setPlayMode both give every part a
 * blanket value first, then overwrite the parts whose field value resolves, so that second pass
 * must run after the first. showAllParts marks every part visible.
 */
using System;
using WelteRix;
using WelteRix.midi;
using WelteRix.utilities;
namespace WelteRix.musicxmlUtilities
{
    /// <summary>
    ///  This class implements some additional methods for processing
    ///  MusicXML files data.</summary>
    public class MusicXMLoader
    {
        /// <summary>
        /// read miscelenous part and update the attribute shown to each part deppends on contened if any
        /// </summary>
        /// <param name="scorePartwise"></param>
        public void updateShowParts(scorepartwise scorePartwise)
        {
            MusicXMLDataReader musicXMLReader = new MusicXMLDataReader(scorePartwise);
            if (scorePartwise != null && scorePartwise.partlist != null && scorePartwise.partlist.scorepart != null)
            {
                foreach (scorepart s in scorePartwise.partlist.getScoreParts())
                {
                    // Every part starts hidden, so only parts named by a matching field end up
                    // shown. With no identification or miscellaneous data, all parts stay hidden.
                    s.show = false;
                }
                if (scorePartwise.identification != null && scorePartwise.identification.miscellaneous != null)
                {
                    foreach(miscellaneousfield misField in scorePartwise.identification.miscellaneous)
                    {
                        if(misField.name != null && misField.name.Equals(MusicXMLConstants.HIDE_SHOW_FIELD))
                        {
                            // Field values that resolve to no part are skipped. A part named by
                            // several fields is simply set visible again.
                            scorepart score_part = musicXMLReader.getPartInHeader(misField.Value);
                            if (score_part != null)
                            {
                                score_part.show = true;
                            }
                        }
                    }
                }
            }
        }
          /// <summary>
          /// all scoreparts attribute show will be updated to be shown
          /// </summary>
          /// <param name="scorePartwise1"></param>
        public void showAllParts(scorepartwise scorePartwise1)
        {
            if (scorePartwise1 != null && scorePartwise1.partlist != null && scorePartwise1.partlist.scorepart != null)
            {
                foreach (scorepart s in scorePartwise1.partlist.getScoreParts())
                {
                    s.show = true;
                }
            }
        }
        /// <summary>
        /// read miscellaneous field for playMode
        /// </summary>
        /// <param name="scorePartwise1"></param>
        /// <param name="playMode"></param>
        public void setPlayMode(scorepartwise scorePartwise1, int playMode)
        {
            // PLAYM_ALONG_MODE keeps playMelody true and clears playAccompaniment, so every part
            // is set to solo and the named parts are then muted. PLAYM_PART_MODE does the reverse:
            // all parts are muted, then the named parts are set to solo. Any other mode leaves
            // both flags true, so every part ends up solo.
            bool playMelody = true;
            bool playAccompaniment = true;
            if (playMode == Constants.PLAYM_ALONG_MODE)
            {
                playAccompaniment = false;
            }
            if (playMode == Constants.PLAYM_PART_MODE)
            {
                playMelody = false;
            }
            MusicXMLDataReader musicXMLReader = new MusicXMLDataReader(scorePartwise1);
            // Requires scorePartwise1 and its partlist to be non-null, since both are used
            // directly here.
            foreach (scorepart s in scorePartwise1.partlist.getScoreParts())
            {
                if (playMelody)
                {
                    s.playMode = Constants.PLAY_MODE_SOLO;
                }
                else
                {
                    s.playMode = Constants.PLAY_MODE_MUTE;
                }
            }
            if (scorePartwise1.identification != null && scorePartwise1.identification.miscellaneous != null)
            {
                foreach (miscellaneousfield misField in scorePartwise1.identification.miscellaneous)
                {
                    if (misField.name != null && misField.name.Equals(MusicXMLConstants.HIDE_SHOW_FIELD))
                    {
                        // The named parts take the accompaniment setting, which overrides the
                        // blanket value set above; field values that resolve to no part are
                        // ignored.
                        scorepart score_part = musicXMLReader.getPartInHeader(misField.Value);
                        if (score_part != null)
                        {
                            if (playAccompaniment)
                            {
                                score_part.playMode = Constants.PLAY_MODE_SOLO;
                            }
                            else
                            {
                                score_part.playMode = Constants.PLAY_MODE_MUTE;
                            }
                        }
                    }
                }
            }
        }
    }
}
