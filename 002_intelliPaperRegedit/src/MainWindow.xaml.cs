using System.Windows;
using System.Windows.Controls;
using intelliPaper.Model;
using intelliPaper.DB;

namespace intelliPaper.Regedit
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            Question q = new Question();
            // Text is stored as typed, empty or multi-line, since the box accepts Return.
            q.QuestionBody = textBox1.Text;
            // The short display text; AddQuestion fails on a null Summary.
            q.Summary = textBox1.Text;
            // Every question saved here gets this one type label; the window offers no other.
            q.QuestionType = "填空题";
            
            DB.Dao.AddQuestion(q);
        }
    }
}
