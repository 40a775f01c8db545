/*
 * Drives a branching story stored as XML. Open parses a Story's content and saved telling, indexes
 * the story, fight and garden nodes that carry an id as shortcut targets, and positions on the
 * telling's first child. Start and the Read overloads then dispatch on the current node's element
 * name and raise Unity events with text blocks, choice interactions, fights or gardens for other
 * code to present. Choices, fights and gardens call back into Read or Save, and Save writes the
 * current node back to Story.Telling so progress resumes there. End clears the position, removes
 * the story from the collection and raises onEnd.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using System.Xml;
using System.Xml.XPath;
using System.Linq;
using DriftwoodIsland;
using UnityEngine.Events;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland{
	
	public class StoryReader
	{
		public StoryEvent onInterupt = new StoryEvent();
		public StoryEvent onEnd = new StoryEvent();
		public StoryEvent onStart = new StoryEvent();
		public StoryEvent onRead = new StoryEvent();
		public StoryInteractionEvent onStoryInteraction = new StoryInteractionEvent();
		public StoryBlockEvent onStoryBlock = new StoryBlockEvent();
		public FightEvent onFightEvent = new FightEvent();
		public GardenEvent onGardenEvent = new GardenEvent();
		public StoryEvent onHuntComplete = new StoryEvent();
		public HuntRewardEvent onHuntReward = new HuntRewardEvent();
		
		private Story story;
		/// <summary>
		/// content holds the whole story document used for shortcut indexing; telling is the node
		/// currently being read and becomes null once the story ends.
		/// </summary>
		private	XmlNode content;
        private	XmlNode telling;
		/// <summary>
		/// Maps an id attribute to the first story, fight or garden node carrying it; rebuilt on
		/// each Open and cleared by Close.
		/// </summary>
		private Dictionary<string,XmlNode> shortcuts;

        private static Dictionary<string, int> aph; 

		/// <summary>
		/// True only while a story is open and a current node remains; End nulls telling, so this
		/// turns false after a story finishes, even before Close runs.
		/// </summary>
		public bool IsReading{
			get{
				if(Current == null){
					return false;
				}
				return telling != null;
			}
		}
		
		public Story Current{
			get{
				return story;
			}
		}
		
		/// <summary>
		/// Parses a serialized telling and builds a Garden from the first garden element anywhere
		/// in it; returns null for an empty string or when no garden element exists.
		/// </summary>
		public static Garden FindGarden(string telling){
            if (string.IsNullOrEmpty(telling))
            {
				return null;
			}	
			XmlReader reader = Collection.Factory.CreateXMLReader(telling);
			XPathDocument doc = new XPathDocument(reader);
			XPathNavigator nav = doc.CreateNavigator();
			XPathNavigator nodeNav = nav.SelectSingleNode("//garden");
			if(nodeNav == null){
				return null;
			}
			Garden garden = new Garden(nodeNav);
			return garden;
		}

		/// <summary>
		/// Same pattern as FindGarden, but looks for an enemy element directly under a fight
		/// element.
		/// </summary>
		public static Enemy FindEnemy(string telling)
		{
            if (string.IsNullOrEmpty(telling))
			{
				return null;
			}
			XmlReader reader = Collection.Factory.CreateXMLReader(telling);
			XPathDocument doc = new XPathDocument(reader);
			XPathNavigator nav = doc.CreateNavigator();
			XPathNavigator nodeNav = nav.SelectSingleNode("//fight/enemy");
            if (nodeNav == null)
            {
				return null;
			}
			Enemy enemy = new Enemy(nodeNav);
			return enemy;
		}

		/// <summary>
		/// Must run before Start or any Read. A story with no content and no generated text is
		/// ended and removed from its location at once, and shortcuts is left unset.
		/// </summary>
		public void Open(Story story){
			this.story = story;
            content = Collection.Factory.CreateXmlDocument(story.Content);
			telling = Collection.Factory.CreateXmlDocument(story.Telling);
			
				if(content == null && string.IsNullOrEmpty(story.Generated))
				{ 
						End();
				story.Location.RemoveStory(story);
                    return;
				}
				else if(content == null && telling != null && !string.IsNullOrEmpty(story.Generated))
				{
					content = Collection.Factory.CreateXmlDocument(story.Telling);
				}
			
			
			
			
			shortcuts = new Dictionary<string, XmlNode>();
			XPathNavigator doc = (content as XmlDocument).CreateNavigator();
			// If two nodes share an id such as "cave", only the first in document order is kept,
			// because the ContainsKey check skips later duplicates.
			XPathNodeIterator nodes = doc.Select("//*[self::story|self::fight|self::garden][@id]");
			foreach(IHasXmlNode selected in nodes){
				XmlNode node = selected.GetNode();
				var id = node.SelectSingleNode("@id").Value;
				Log.log(this, id);
				if(!shortcuts.ContainsKey(id)){
					shortcuts.Add(id, node);
				} 
			}
			// Moves from the parsed document to its first child, which is the node Read dispatches
			// on.
			telling = telling.FirstChild;
		}
		
		public void Interupt(){
			// The story is captured before Close nulls it, so onInterupt listeners still receive
			// the interrupted story.
			Story interrupted = story;
			Collection.RemoveStory(story.Id);
			Close();
			onInterupt.Invoke (interrupted);
		}
		
		/// <summary>
		/// Drops all reading state without raising any event or removing the story from anywhere.
		/// </summary>
		public void Close(){
			if(story != null){
				content = null;
				telling = null;
				shortcuts = null;
				story = null;
			}
		}

        public void Start()
		{
			// onStart fires before the first node is read, so listeners can prepare before any
			// blocks or choices arrive.
			onStart.Invoke(story);
            Read();
		}
		
		//choice shell continues here...
		public void Save(XmlNode telling){
			story.Telling = telling != null ? Collection.Factory.CreateXmlString(telling) : null;
		}
		
		/// <summary>
		/// Handles a picked choice. End choices clear the saved position and detach the story from
		/// its location; hunt ends then emit the reward before onHuntComplete.
		/// </summary>
		public void Read(StoryChoice data){
			XmlNode next = data.next;
			if( data.type.HasFlag(ChoiceType.End)){
				Save(null);
				
				story.Location.RemoveStory(story);
                if (data.type.HasFlag(ChoiceType.HuntEnd))
                {
					onHuntReward.Invoke(data.huntReward);
					onHuntComplete.Invoke(story);
				}
			}
			// Escape and End both stop reading: each person on the story gets TriggerWants and,
			// when not null, UseCharge, and then End runs.
			if(data.type.HasFlag(ChoiceType.Escape) || data.type.HasFlag(ChoiceType.End)){//person trigger check

                if (story.People != null)
                {
                    for (int i = 0; i < story.People.Count ; ++i)
					{
						Commands.TriggerWants(story.People[i], story.People[i]);
                        if(story.People[i] != null)
							story.People[i].UseCharge();
					}
				}
				
				End();
				return;
			} 
			// An unknown shortcut id makes TryGetValue set next to null, so nothing is saved and
			// Read ends the story.
			if(data.type.HasFlag(ChoiceType.Shortcut)){
				shortcuts.TryGetValue(data.shortcut, out next);
			}
			
			// Only a real next node is saved, so a null next keeps the previous saved position
			// while reading ends.
			if (next != null)
            {
              Save(next);
            }
			
			telling = next;
			Read();
		}
		
		
		/// <summary>
		/// Jumps straight to a node without saving it first; Garden uses this for its win and lose
		/// branches.
		/// </summary>
		public void Read(XmlNode node)
		{
			telling = node;
			Read();
		}

        /// <summary>
        /// An unknown element name clears the save and removes the story from its location before
        /// ending; a null node only ends it.
        /// </summary>
        private void Read()
        {	
            if (telling != null)
            {
				switch (telling.Name)
                {
					case "story":
						ReadStoryPart();
						break;
					
					case "fight":
						ReadFightPart();
						break;
					
					case "garden":
						ReadGardenPart();
						break;
						
					default:
                        Save(null);
						story.Location.RemoveStory(story);
						
						End();
						break;
				}
			}
			else
            {
				End();
			}
		}
		
		private void ReadStoryPart()
		{
			// A blacklisted location ends reading without clearing the save or removing the story
			// from its location.
			if( story.Location.IsBlacklisted())
			{
				End ();
				return;
			}
            
			onRead.Invoke(story);

			StoryInteraction interaction = new StoryInteraction{
				Type = StoryInteractionType.Choice,
				Owner = story.Location,
				Choices = new List<StoryChoice>()
			};
			
			// Display blocks are raised at once in document order, while choices are collected and
			// sent afterwards together as one interaction.
			foreach(XmlNode node in telling.ChildNodes){
				switch(node.Name)
                        {
					case "textBlock":
						onStoryBlock.Invoke(CreateBlock(node));
						break;

					case "description":
						onStoryBlock.Invoke(CreateDescription(node));
						break;

					case "image":
						onStoryBlock.Invoke(CreateImage(node));
						break;

					case "animation":
						onStoryBlock.Invoke(CreateAnimation(node));
						break;

					case "choice":
						interaction.Choices.Add(CreateChoice(node));
						break;

					case "addon":
						// Each addon ORs in an enum flag parsed by name from its type attribute; a
						// missing attribute or an unknown name throws.
						interaction.Type |= (StoryInteractionType)System.Enum.Parse(typeof(StoryInteractionType), node.Attributes["type"].Value);
						break;
				}
			}
			
			
			if(interaction.Choices.Count > 0) {
				// If every choice has the Cost flag and none is affordable, one is picked at
				// random (with three choices, an index from 0 to 2), keeps its Cost flag, and its
				// cost is passed to RemoveCost; the first choice that is free or affordable stops
				// this check.
				bool hasCost = true;
				foreach(StoryChoice choice in interaction.Choices)
                        {
					if(!choice.type.HasFlag(ChoiceType.Cost)){
						hasCost = false;
						break;
					}
					if(ShopManager.instance.CanPay(choice.costGain)){
						hasCost = false;
						break;
					}
				}
				if(hasCost){
					int rnd = UnityEngine.Random.Range(0, interaction.Choices.Count);
					StoryChoice temp = interaction.Choices[rnd];
					temp.type |= ChoiceType.Cost;
					ShopManager.instance.RemoveCost(temp.costGain);
					interaction.Choices[rnd] = temp;
				}
				onStoryInteraction.Invoke(interaction);
			}
			else{
                // With no choices the node is a dead end: the save is cleared, and the story is
                // removed from its location and ended.
                Save(null);
				story.Location.RemoveStory(story);
				End();
			}
		}
		
		private void ReadFightPart(){
            if (story.Location.IsBlacklisted())
            {
				End (); 
				return;
			}
			onRead.Invoke( story);
			Fight fight = new Fight();

			fight.telling = telling;
			fight.storyReader = this;
			
			// The defaults keep type None, so a fight without an escape choice gets no escape, and
			// one without a continue choice keeps a default attack.
			StoryChoice escapeChoice = new StoryChoice(), attackChoice = new StoryChoice();
			foreach(XmlNode node in telling.ChildNodes){
				switch(node.Name){
					case "enemy":
						fight.enemy = CreateEnemy(node);
						break;
					case "win":
						fight.win = node.FirstChild;
						break;
					case "lose":
						fight.lose = node.FirstChild;
						break;
					case "choice":
						StoryChoice choice = CreateChoice(node);
						// A later matching choice replaces an earlier one, and a single choice can
						// serve as both escape and attack.
						if(choice.type.HasFlag(ChoiceType.Escape)){
							escapeChoice = choice;
						}
						if(choice.type.HasFlag(ChoiceType.Continue)){
							attackChoice = choice;
						}
						break;
				}
			}
			if(escapeChoice.type.HasFlag(ChoiceType.Escape)){
				// The escape choice is rebuilt from its XML node, which gives a fresh StoryChoice
				// with the same flags.
				fight.escape = CreateChoice(escapeChoice.content);
			}
			fight.attack = attackChoice;
			fight.location = story.Location;
			// People are copied into a new list, and each fight gets a new GUID as its uid.
			fight.people = story.People.ToList();
			fight.uid = System.Guid.NewGuid().ToString();
			onFightEvent.Invoke(fight);
        }
		
		private void ReadGardenPart(){
			onRead.Invoke( story);
			Garden garden = CreateGarden(telling);
			// The garden needs this reader to save progress and to jump to its win or lose node.
			garden.storyReader = this;
			onGardenEvent.Invoke(garden);
		}
		
		/// <summary>
		/// Combines a description child and an image child into one text block; a later child of
		/// the same kind overwrites the earlier one's values.
		/// </summary>
		private StoryBlock CreateBlock(XmlNode node){
			StoryBlock block = new StoryBlock();
			block.isTextBlock = true;
			foreach(XmlNode child in node.ChildNodes){
				switch(child.Name){
					case "description":
						StoryBlock des = CreateDescription(child);
						block.text = des.text;
						block.hasText = des.hasText;
						break;
					case "image":
						StoryBlock img = CreateImage(child);
						block.hasImage = img.hasImage;
						block.hasPerson = img.hasPerson;
						block.id = img.id;
						break;
				}
			}
			return block;
		}
		
		private StoryBlock CreateImage(XmlNode node){
			StoryBlock block = new StoryBlock();
			
			// A missing type counts as icon; any other type value, such as person, sets hasPerson
			// instead of hasImage.
			string type = node.Attributes["type"] != null ? node.Attributes["type"].Value : "icon";
			block.hasImage = type == "icon";
			block.hasPerson = !block.hasImage;
			block.id = node.Attributes["id"] != null ? node.Attributes["id"].Value : string.Empty;
			return block;
		}
		
		private StoryBlock CreateAnimation(XmlNode node){
			StoryBlock block = new StoryBlock();
			
			block.id = node.Attributes["id"] != null ? node.Attributes["id"].Value : string.Empty;
			block.hasAnimation = true;
			return block;
		}
		private StoryBlock CreateDescription(XmlNode node){
			StoryBlock block = new StoryBlock();
			
			// A positive numeric i18n attribute selects localized text; a zero, negative or
			// unparsable value falls back to the element's own text.
			int i18n = 0;
			if(node.Attributes["i18n"] != null){
			int.TryParse(node.Attributes["i18n"].Value, out i18n);
			}
			block.text = i18n > 0 ? Localization.Get(i18n) : node.InnerText;
			block.hasText = true;
			return block;
		}
		
		private static Enemy CreateEnemy(XmlNode node){
			Enemy enemy = new Enemy(node);
			return enemy;
		}
		
		private static Garden CreateGarden(XmlNode node){
			Garden garden = new Garden(node);
			return garden;
		}
		
		/// <summary>
		/// Flags are combined child by child, so order matters: an end child that follows a story
		/// child sets End again and drops next.
		/// </summary>
		private StoryChoice CreateChoice(XmlNode node){
			StoryChoice choice = new StoryChoice();
			
			choice.storyReader = this;
			choice.content = node;
			choice.costGain = new DriftwoodIsland.Data.CostGain(node, story);
			choice.type = ChoiceType.None;

			if (choice.costGain.HasCost)
				choice.type |= ChoiceType.Cost;
			else
				choice.type &= ~ChoiceType.Cost;

			if (choice.costGain.HasGain)
				choice.type |= ChoiceType.Gain;
			else
				choice.type &= ~ChoiceType.Gain;

			// A choice starts out as End, and every child that leads somewhere clears it, so a
			// choice with only a title ends the story.
			choice.type |= ChoiceType.End;
			
			foreach(XmlNode child in node.ChildNodes){
				switch(child.Name){
					case "title":
						int i18n = 0;
						if(child.Attributes["i18n"] != null){
							int.TryParse(child.Attributes["i18n"].Value, out i18n);
						}
						string text = i18n > 0 ? Localization.Get(i18n) : child.InnerText;
						choice.text = text.ReplaceWithIcons();
						break;
						
					case "story":
						choice.next = child;
						choice.type |= ChoiceType.Story;
						choice.type &= ~ChoiceType.End;
						break;
						
					case "fight":
						choice.next = child;
						choice.type |= ChoiceType.Fight;
						choice.type &= ~ChoiceType.End;
						break;
						
					case "garden":
						choice.next = child;
						choice.type |= ChoiceType.Garden;
						choice.type &= ~ChoiceType.End;
						break;
						
					case "end":
						choice.next = null;
						choice.type |= ChoiceType.End;
						break;
						
					case "continue":
						// continue and escape point next back at the current node, so picking them
						// reads it again.
						choice.next = telling; //continues story, fight or garden
						choice.type |= ChoiceType.Continue;
						choice.type &= ~ChoiceType.End;
						break;
						
					case "shortcut":
						choice.shortcut = child.Attributes["id"] != null ? child.Attributes["id"].Value : string.Empty;
						choice.type |= ChoiceType.Shortcut;
						choice.type &= ~ChoiceType.End;
						break;

					// restart and theend add nothing and leave the choice as built so far.
					case "restart":
						break;
						
					case "theend":
						break;
						
					case "escape":
						choice.type |= ChoiceType.Escape;
						choice.next = telling;
						choice.type &= ~ChoiceType.End;
						break;
						
					// A hunt end keeps End and parses its reward attributes; a missing or
					// non-numeric chance or amount throws.
					case "huntend":
						choice.type |= ChoiceType.HuntEnd;
						choice.type |= ChoiceType.End;
						choice.next = telling;
						
						HuntRewardType type = (HuntRewardType)System.Enum.Parse(typeof(HuntRewardType), child.Attributes["type"].Value);
						int chance = int.Parse(child.Attributes["chance"].Value);
						int amount = int.Parse(child.Attributes["amount"].Value);
						string itemId = child.Attributes["id"].Value;
						
						choice.huntReward = new HuntRewardItem{
							Type = type,
							Chance = chance,
							Amount = amount,
							Id = itemId
						};
						
						
						break;
				}
			}
			return choice;
		}
		
		/// <summary>
		/// Nulling telling makes IsReading false; the story leaves the collection before onEnd
		/// fires, while its saved telling is left as it is.
		/// </summary>
		private void End(){
			Log.log(this, "STORY END TRIGGERED!");
            AnalyticsManager.SendEvent("story_end", new Dictionary<string, object>{{"story_id", story.Id}, {"choice_count", -1}, {"time", -1}});
			telling = null;
            Collection.RemoveStory(story.Id);
			onEnd.Invoke(story);
		}
	}

	/// <summary>
	/// Holds one garden node from a story, its parsed settings and its saved progress, and reports
	/// level results back through the StoryReader that raised it.
	/// </summary>
	public class Garden{
		public XmlNode telling;
		public StoryReader storyReader;
		
		private string data;

        public Garden(XPathNavigator navigator){
		}
		
		public Garden(XmlNode node){
			Load(node);
		}
		

		public GardenType Type{get;set;}
		public IconInfo IconInfo{get;set;}

		public XmlNode lose{get;set;}
		public XmlNode win{get;set;}
		public string Data{get;set;}
        public string GroupId { get; set; }
		
		
		
		
		/// <summary>
		/// A null node leaves every property unset.
		/// </summary>
		public void Load(XmlNode node){
			telling = node;
			
			if(telling == null){
				return;
			}
			
			// These paths are relative and so search only this garden node.
			XmlNode iconNode = telling.SelectSingleNode("iconInfo");
			IconInfo = Collection.Factory.CreateIconInfo(Collection.Factory.CreateXMLReader(Collection.Factory.CreateXmlString(iconNode)));   
			
			XmlNode typeNode = telling.SelectSingleNode("levels/@type");
			// Type names match case-insensitively, so levels type values that differ only in case
			// parse to the same GardenType.
			this.Type = (GardenType)System.Enum.Parse(typeof(GardenType), typeNode.Value, true);

            XmlNode groupIdNode = telling.SelectSingleNode("levels/@id");
            if (groupIdNode != null)
            {
                GroupId = groupIdNode.Value;
            }
            else
            {
                GroupId = null;
            }
			
			// win and lose hold the story nodes under those elements; LevelComplete and End read
			// them.
			this.win = telling.SelectSingleNode("win/story");
			this.lose = telling.SelectSingleNode("lose/story");

			//add saved data
            XmlNode dataNode = telling.SelectSingleNode("save");
            // If the first child of save is not a CDATA section, the cast throws and the error is
            // ignored, leaving data unchanged.
            try {
                if (dataNode != null)
                {
                    XmlCDataSection cData = (XmlCDataSection)dataNode.ChildNodes[0];
                    data = cData.Data;
                }
            }
            catch {

            }
			
			
	        
		}
		
		/// <summary>
		/// Keeps data for Start and writes it as the only CDATA content of a save child, creating
		/// that child if needed. It then stores the whole garden node as the story's telling, so
		/// reopening resumes at this garden with its data. storyReader must be set first, which
		/// ReadGardenPart does.
		/// </summary>
		public void Save(string data){
			this.data = data;
			
			XmlNode dataNode = telling.SelectSingleNode("save");
            if (dataNode == null)
            {
				dataNode = telling.OwnerDocument.CreateElement("save");
				XmlNode gardenNode = telling;
				gardenNode.AppendChild(dataNode);
			}
			XmlCDataSection cData = telling.OwnerDocument.CreateCDataSection(data);
			dataNode.InnerXml = cData.OuterXml;
			storyReader.Save(telling);
		}
		
		//start point for garden
		public string Start(){
			// Returns the saved data, or null when nothing has been loaded or saved.
			if(data != null){
				return data;
			}
            return null;
		}
		
		/// <summary>
		/// Always saves first; only the last level moves the story on to the win node, and the
		/// return value tells whether it did.
		/// </summary>
		public bool LevelComplete(string data, bool lastLevel){
			Save(data);
			if(lastLevel){
				storyReader.Read(win);
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Saves, then reads the lose node unless skipRead is set; always returns true.
		/// </summary>
		public bool End(string data, bool skipRead = false){
			Save(data);
            if (!skipRead)
            {
				storyReader.Read(lose);
			}
			return true;
		}
	}
}
