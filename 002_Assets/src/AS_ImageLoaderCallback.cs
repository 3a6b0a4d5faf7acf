// Told when an image file has been downloaded.
public delegate void AS_ImageLoaderCallback(string fileName);
