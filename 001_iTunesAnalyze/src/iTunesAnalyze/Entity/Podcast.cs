/*
 * Adds podcast fields to Track: a feed URL, a title and an author list that starts empty, so
 * addPodcastAuthor can append at once. Its Podcasturl hides Track.Podcasturl and has its own
 * storage, so the value read depends on whether the reference is typed as Podcast or Track.
 */
using System.Collections.Generic;


namespace iTunesAnalyze.Entity
{
    public class Podcast:Track
    {
        /// <summary>
        /// podcast url
        /// </summary>
        private string _podcasturl = "";

        /// <summary>
        /// podcast title
        /// </summary>
        private string _podcasttitle = "";

        /// <summary>
        /// podcast author
        /// </summary>
        private List<string> podcastAuthors = new List<string>();

        public string Podcasturl
        {
            get { return _podcasturl; }
            set { _podcasturl = value; }
        }
        public string Podcasttitle
        {
            get { return _podcasttitle; }
            set { _podcasttitle = value; }
        }

        public List<string> PodcastAuthors
        {
            get { return podcastAuthors; }
            set { podcastAuthors = value; }
        }

        /// <summary>
        /// Appends the author as given, duplicates included.
        /// </summary>
        public void addPodcastAuthor(string author)
        {
            this.podcastAuthors.Add(author);
        }
    }
}
