// The notice list's tabs, in their order: latest, normal, others.
public enum AS_NoticeGrop { LATEST, NORMAL, NONE }
