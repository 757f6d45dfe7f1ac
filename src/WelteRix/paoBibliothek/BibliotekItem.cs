/*
 * Holds one library entry's id, title and checksum strings as private fields with get/set pairs;
 * BibliotekManager fills each one from the song-list response.
 */
using System;

namespace WelteRix.paoBibliothek
{
    public class BibliotekItem
    {private String id;
 
    private String title;
    
    private String md5sum;

    public String getId() {
        return id;
    }

    public void setId(String id) {
        this.id = id;
    }

    public String getTitle() {
        return title;
    }

    public void setTitle(String title) {
        this.title = title;
    }

    public String getMd5sum() {
        return md5sum;
    }

    public void setMd5sum(String md5sum) {
        this.md5sum = md5sum;
    }
}

}
