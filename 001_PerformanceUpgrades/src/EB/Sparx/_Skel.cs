namespace Chat { public class Chat_Popup : Window { public enum ChatState {} public class InitInfo {} } }
