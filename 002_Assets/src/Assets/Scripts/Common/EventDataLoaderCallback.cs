// Told when a data file has been downloaded, or failed to be.
public delegate void EventDataLoaderCallback(string fileName, bool isSuccess);
