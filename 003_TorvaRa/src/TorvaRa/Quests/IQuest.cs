namespace TorvaRa.Quests
{
    /// <summary>
    /// A quest the QuestSystem can start, end and reload.
    /// </summary>
    public interface IQuest
    {
        bool IsComplete { get; }

        void OnStartQuest();

        void OnEndQuest(bool wasCompleted);

        void OnQuestLoaded();
    }
}
